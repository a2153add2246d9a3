using System;
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Direct SQL for the deliveries tests' own rows (ids 97000-97999).</summary>
    internal static class Db
    {
        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        public static T Scalar<T>(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.ExecuteScalar<T>(sql, p);
        }
    }
}
