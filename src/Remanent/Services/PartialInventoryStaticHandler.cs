using Devart.Data.PostgreSql;
using Dapper;
using System;

namespace SelroTro.MotoDB.Remanent.Services
{
    /// <summary>
    /// Statyczne operacje powiązane z PartialInventory
    /// </summary>
    public static class PartialInventoryStaticHandler
    {
        /// <summary>
        /// Sprawdzenie czy tabela magazyn posiada pole 'blokadaremanent' - służące do blokady artykułu na czas remanentu cz.
        /// </summary>
        public static bool IsPartialInventoryAvailable()
        {
            // The lookup filters on table and column name only, so a table named magazyn in any
            // schema on the search path makes the result true.
            const string query = "SELECT EXISTS (SELECT 1 FROM information_schema.columns WHERE table_name = 'magazyn' AND column_name = 'blokadaremanent'); ";
            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    return conn.QuerySingle<bool>(query);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a lost connection, is logged and reported as "feature
                // unavailable" rather than thrown.
                new SVLog().ZapiszBlad("IsPartialInventoryAvailable", "Sprawdzenie czy tabel magazyn posiada kolumne 'blokadaremanent'", e);
                return false;
            }
        }
    }
}
