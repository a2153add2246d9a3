using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Reports.Helpers
{
    /// <summary>
    /// Runs a query on a connection from SVDBManager.GetConnectionPostG and maps the rows to T. One
    /// overload takes parameters and the other does not. Either one logs any failure under the
    /// caller's name and returns an empty list.
    /// </summary>
    public static class DapperExtension
    {
        public static List<T> GetDataFromDB<T>(string query, string caller)
        {
            try
            {
                using (IDbConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    // ToList runs inside the using block, so the rows are fully read before the
                    // connection is disposed.
                    return conn.Query<T>(query).ToList();
                }
            }
            catch (Exception ex)
            {
                // Because an empty list is returned here, callers see a failure the same way as a
                // query that found no rows.
                new SVLog().ZapiszBlad(caller, "Pobieranie danych z bazy", ex);
                return new List<T>();
            }
        }
        /// <summary>
        /// Same flow as the overload above, with dp bound to the query's named parameters.
        /// </summary>
        public static List<T> GetDataFromDB<T>(string query, string caller, DynamicParameters dp)
        {
            try
            {
                using (IDbConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    return conn.Query<T>(query, dp).ToList();
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(caller, "Pobieranie danych z bazy", ex);
                return new List<T>();
            }
        }
    }
}
