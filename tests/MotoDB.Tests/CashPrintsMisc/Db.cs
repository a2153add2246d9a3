using System.Configuration;
using Dapper;
using Npgsql;

namespace MotoDB.Tests.CashPrintsMisc
{
    /// <summary>Direct SQL for setting up and checking rows in the shared test database.</summary>
    internal static class Db
    {
        public static NpgsqlConnection Open()
        {
            var c = new NpgsqlConnection(TestConfig.ConnectionString);
            c.Open();
            return c;
        }

        public static int Exec(string sql, object p = null)
        {
            using (var c = Open()) return c.Execute(sql, p);
        }

        public static T Scalar<T>(string sql, object p = null)
        {
            using (var c = Open()) return c.ExecuteScalar<T>(sql, p);
        }
    }
}
