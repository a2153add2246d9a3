// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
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

        public new PgSqlConnection Connection => Inner.Connection == null ? null : _connection;
        protected override DbConnection DbConnection => Connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
