/*
 * Reads and writes the endpoint JSON stored for an online supplier, keyed by contractor and
 * branch. Each call opens its own connection and disposes it when the call ends. The two methods
 * handle errors differently: saving logs the error and throws, while loading logs it and returns
 * an empty string.
 */
using Dapper;
using SelroTro.MotoDB.ExternalServices.Abstracts;
using System;

namespace SelroTro.MotoDB.ExternalServices.ConfirmDeliveryOnline
{
    public class ConfirmDeliveryOnlineService : IConfirmDeliveryOnlineService
    {
        /// <summary>
        /// Overwrites the stored JSON for the matching contractor and branch rows; if no row
        /// matches, nothing is updated and no error is raised.
        /// </summary>
        public void SaveEndpoints(string json, int contractorID, int branchId)
        {
            var query = $@"UPDATE dostawca_online SET dostawa_online_adresy = :json WHERE kontr_id = :contractorID AND filia_id = :branchId";

            try
            {
                using (var dbConn = new SVDBManager().GetConnectionPostG())
                {
                    dbConn.Execute(query, new {json, contractorID, branchId });
                }
            }
            catch (Exception ex)
            {
                // The caller gets only a generic exception with a fixed message; the original
                // exception is recorded only by this log call.
                var logger = new SVLog();
                logger.ZapiszBlad("SaveEndpoints", "Zapisaywanie adresów serwisu zewnętrznego", ex);
                throw new Exception("Nie udało się zapisać adresu");
            }
        }

        public string GetEndpoints(int contractorid, int branchId)
        {
            var query = $@"SELECT dostawa_online_adresy FROM dostawca_online WHERE kontr_id = :contractorid AND filia_id = :branchId";

            try
            {
                using (var dbConn = new SVDBManager().GetConnectionPostG())
                {
                    // Returns null when no row matches. It throws if more than one row matches,
                    // and the catch below then turns that into an empty string.
                    return dbConn.QuerySingleOrDefault<string>(query, new { contractorid, branchId });
                }
            }
            catch (Exception ex)
            {
                var logger = new SVLog();
                logger.ZapiszBlad("GetEndpoints", "Wczytywanie adresów serwisu zewnętrznego", ex);
                // Callers therefore see an empty string on any database error, which is not the
                // same as the null returned for a missing row.
                return string.Empty;
            }
        }
    }
}
