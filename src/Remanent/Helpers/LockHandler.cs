/*
 * Sets or clears the blokadaremanent flag on magazyn rows tied to an inventory location, always
 * using the connection that the caller passes in. HandleSaleLock switches the flag for whole
 * mag_id groups, while TryToUnblockArticles clears it only for articles that no other location of
 * the same warehouse still holds in a snapshot.
 */
using Dapper;
using SelroTro.Ogolne.Models.Inventory;
using System.Data;

namespace SelroTro.MotoDB.Remanent.Helpers
{
    internal static class LockHandler
    {
        /// <summary>
        /// Lock writes 'T' and Unlock writes 'N' to every magazyn row whose mag_id is listed for
        /// the location in mag_lokalizacja. Any other operation type changes nothing.
        /// </summary>
        public static void HandleSaleLock(int localisationId, OperationType operationType, IDbConnection conn)
        {
            switch (operationType)
            {
                case OperationType.Lock:
                    string lockActionCommand = $@"UPDATE magazyn SET blokadaremanent = 'T' where mag_id IN (SELECT mag_id FROM mag_lokalizacja WHERE lokalizacja_id = :localisationId)";
                    conn.Execute(lockActionCommand, new { localisationId });
                    break;
                case OperationType.Unlock:
                    string unlockActionCommand = $@"UPDATE magazyn SET blokadaremanent = 'N' where mag_id IN (SELECT mag_id FROM mag_lokalizacja WHERE lokalizacja_id = :localisationId)";
                    conn.Execute(unlockActionCommand, new { localisationId });
                    break;

            }
        }

        public static void TryToUnblockArticles(int locId, IDbConnection conn)
        {
            // A zero id or a missing connection makes this call do nothing.
            if (locId == 0 || conn == null) return;
            // Articles still present in remanent_cz_snapshot for a different location with the
            // same nr_magazynu keep their lock. Rows are matched on both art_id and nr_magazynu.
            var sqlUnblockSku = @"UPDATE magazyn 
                              SET blokadaremanent = 'N' 
                              FROM
	                              ( SELECT magl.art_id, slok.nr_magazynu 
	                                FROM mag_lokalizacja magl 
                                    LEFT JOIN s_lokalizacja slok ON slok.lokalizacja_id = magl.lokalizacja_id
	                                WHERE magl.lokalizacja_id = :loc AND magl.art_id NOT IN 
	                                    (SELECT art_id FROM remanent_cz_snapshot WHERE lokalizacja_id != :loc2 AND nr_magazynu = 
                                            (SELECT nr_magazynu FROM s_lokalizacja WHERE lokalizacja_id = :loc3))) AS foo	
                              WHERE magazyn.art_id = foo.art_id AND magazyn.nr_magazynu = foo.nr_magazynu;";

            // The same id is bound under three names, one for each placeholder in the SQL.
            conn.Execute(sqlUnblockSku, new { loc = locId, loc2 = locId, loc3 = locId });
        }
    }
}
