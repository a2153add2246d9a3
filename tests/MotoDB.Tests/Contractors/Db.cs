/*
 * SQL helpers for the contractor tests: each call opens its own connection through SVDBManager,
 * runs it with Dapper and disposes it. Contractor rebuilds one contractor row, using :name
 * parameters.
 */
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Contractors
{
    /// <summary>Direct SQL for the tests' own rows (contractor ids 91000-91999).</summary>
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

        /// <summary>Fresh contractor row with the given id and short name.</summary>
        public static void Contractor(int id, string skrot, string extraSet = null)
        {
            // Removes the contractor and any central link in which it appears on either side, so
            // the insert below cannot collide with rows from an earlier run.
            Exec("delete from kontrahent where kontr_id = :id; delete from contrahents_central where central_id = :id or sub_contrahent_id = :id", new { id });
            // Derives every other field from the id, e.g. id 91001, skrot "A" gives nazwa "A sp. z
            // o.o.", fiks "F91001" and nr_cyvedor "C91001"; both NIP fields are empty strings.
            Exec("insert into kontrahent (kontr_id, skrot, nazwa, fiks, nr_cyvedor, nip, nipx) values (:id, :skrot, :nazwa, :fiks, :cyv, '', '')", new { id, skrot, nazwa = skrot + " sp. z o.o.", fiks = "F" + id, cyv = "C" + id });
            // extraSet is pasted into the statement as a raw SET clause, such as "nip = '1'".
            if (extraSet != null) Exec("update kontrahent set " + extraSet + " where kontr_id = :id", new { id });
        }
    }
}
