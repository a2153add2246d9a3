// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Devart.Data.PostgreSql
{
    public class PgSqlConnection : DbConnection
    {
        /// <summary>
        /// The AppContext switch is process-wide, so it changes timestamp handling for every Npgsql
        /// connection in the program, not only those made through this class; Devart's own
        /// PgSqlConnection has no such side effect.
        /// </summary>
        static PgSqlConnection()
        {
            // timestamp columns take and give DateTime of any Kind, as with Devart
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        string _connectionString = "";
        internal NpgsqlConnection Inner { get; private set; } = new NpgsqlConnection();

        public PgSqlConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => _connectionString;
            set { _connectionString = value ?? ""; Inner.ConnectionString = Devart.Data.ConnectionStringMap.ToNpgsql(_connectionString); }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override int ConnectionTimeout => Inner.ConnectionTimeout;

        // The current schema: the first of the search path, asked of the server when open.
        public string Schema
        {
            get
            {
                if (Inner.State == ConnectionState.Open)
                    using (var c = new NpgsqlCommand("select current_schema()", Inner)) return Convert.ToString(c.ExecuteScalar());
                var sp = new NpgsqlConnectionStringBuilder(Inner.ConnectionString).SearchPath;
                return string.IsNullOrEmpty(sp) ? "public" : sp.Split(',')[0].Trim();
            }
        }

        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        PgSqlTransaction _transaction;
        internal PgSqlTransaction OpenTransaction => _transaction?.Connection != null ? _transaction : null;

        public new PgSqlTransaction BeginTransaction() => BeginTransaction(IsolationLevel.Unspecified);
        public new PgSqlTransaction BeginTransaction(IsolationLevel isolationLevel) => _transaction = new PgSqlTransaction(this, Inner.BeginTransaction(isolationLevel));

        // Commit/Rollback on the connection end the transaction last begun on it.
        public void Commit() => _transaction.Commit();
        public void Rollback() => _transaction.Rollback();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel);

        public new PgSqlCommand CreateCommand() => new PgSqlCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
