// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Devart.Data.PostgreSql
{
    public class PgSqlTransaction : DbTransaction
    {
        readonly PgSqlConnection _connection;
        internal NpgsqlTransaction Inner { get; }

        internal PgSqlTransaction(PgSqlConnection connection, NpgsqlTransaction inner) { _connection = connection; Inner = inner; }

        bool _disposed;

        // null once the transaction has ended (committed, rolled back or disposed)
        public new PgSqlConnection Connection
        {
            get { try { return _disposed || Inner.Connection == null ? null : _connection; } catch (ObjectDisposedException) { return null; } }
        }
        protected override DbConnection DbConnection => Connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) { _disposed = true; Inner.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
