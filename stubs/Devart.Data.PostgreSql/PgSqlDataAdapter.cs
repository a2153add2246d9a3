// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System.Data.Common;

namespace Devart.Data.PostgreSql
{
    public class PgSqlDataAdapter : DbDataAdapter
    {
        public PgSqlDataAdapter() { }
        public PgSqlDataAdapter(PgSqlCommand selectCommand) { SelectCommand = selectCommand; }
        public PgSqlDataAdapter(string selectCommandText, PgSqlConnection selectConnection) { SelectCommand = new PgSqlCommand(selectCommandText, selectConnection); }

        public new PgSqlCommand SelectCommand { get => (PgSqlCommand)base.SelectCommand; set => base.SelectCommand = value; }
    }
}
