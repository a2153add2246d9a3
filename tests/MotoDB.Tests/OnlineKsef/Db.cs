using System.Configuration;
using Dapper;
using Npgsql;

namespace MotoDB.Tests.OnlineKsef
{
    /// <summary>Direct SQL for setting up and checking rows in the shared test database (ids 97xxx).</summary>
    internal static class Db
    {
        public static NpgsqlConnection Open()
        {
            var c = new NpgsqlConnection(TestConfig.ConnectionString);
            c.Open();
            return c;
        }

        /// <summary>An opened connection of the library's own kind, for members that take one.</summary>
        public static Devart.Data.PostgreSql.PgSqlConnection OpenPg() => new SelroTro.MotoDB.SVDBManager().GetConnectionPostG();

        public static int Exec(string sql, object p = null) { using (var c = Open()) return c.Execute(sql, p); }
        public static T Scalar<T>(string sql, object p = null) { using (var c = Open()) return c.ExecuteScalar<T>(sql, p); }
    }
}
