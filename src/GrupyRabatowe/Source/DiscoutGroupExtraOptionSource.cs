/*
 * Maintains per-contractor rows in grupy_rabatowe_informacje that flag a discount-group position
 * with 'T' in domyslna_wartosc_dla_podgrup. Rows are keyed by contractor, profile number, and the
 * position serialized to JSON in nr_grupy_rabatowej. Lookups and deletes only match if a position
 * serializes to exactly the same text it was stored with. Switching the option off deletes the
 * row, and switching it on inserts one only if it is absent.
 */
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Interfaces;
using SelroTro.Ogolne.Slowniki.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.GrupyRabatowe.Source
{
    internal class DiscoutGroupExtraOptionSource
    {
        private readonly IConnectionHandler _conn;
        private const string Table = "grupy_rabatowe_informacje";

        public DiscoutGroupExtraOptionSource(IConnectionHandler conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// Filters by contractor only, so rows from every profile are returned; a query failure
        /// gives an empty list.
        /// </summary>
        internal List<DiscoutGroupOption> GetAllPositionsWithMarkedForAllOption(int contractorId)
        {
            string query = "SELECT nr_grupy_rabatowej, domyslna_wartosc_dla_podgrup FROM grupy_rabatowe_informacje WHERE kontr_id = :contractorId";
            return _conn.QueryResultWithTryCatch(query, new { contractorId }, "Wczytywanie dodatkowych opcji dla grup rabatowych")
                .Select(s => new DiscoutGroupOption(s.nr_grupy_rabatowej, s.domyslna_wartosc_dla_podgrup))
                .ToList();
        }

        internal bool UpdateContractorForAllField(int contractorId, DiscoutGroupsUnit.DiscoutGroupPosition dgp, int profileNo, bool isOn)
        {
            bool wasUpdated = false;
            string condition = "WHERE kontr_id = :contractorId AND profil_no = :profileNo AND nr_grupy_rabatowej = :dgp";
            var dp = _conn.GenerateDynamicParameters(
                    new Dictionary<string, dynamic>
                    {
                        { "contractorId", contractorId },
                        { "profileNo", profileNo },
                        { "dgp", JsonConvert.SerializeObject(dgp) },
                    });

            if (!isOn)
            {
                string delete = "DELETE FROM grupy_rabatowe_informacje " + condition;
                wasUpdated = _conn.SafeCommandOperation(delete, dp, "Usuniecie wpisu w tabeli grupy_rabatowe_informacje");
            }
            else
            {
                string checkQuery = "SELECT EXISTS (SELECT * FROM grupy_rabatowe_informacje " + condition + ")";
                // Throws on a database error instead of returning false.
                bool exists = _conn.SingleQueryResult<bool>(checkQuery, dp);
                // An existing row leaves wasUpdated false, so true means an insert happened or the
                // delete statement ran.
                if (!exists)
                {
                    string insert = "INSERT INTO grupy_rabatowe_informacje (kontr_id, profil_no, nr_grupy_rabatowej, domyslna_wartosc_dla_podgrup) VALUES (:contractorId, :profileNo, :dgp, 'T')";
                    wasUpdated = _conn.SafeCommandOperation(insert, dp);
                }
            }
            return wasUpdated;
        }

        internal void UpdateProfileNoForAllFields(int contractorId, int profileNo)
        {
            // Moves every row of the contractor that sits on another profile onto profileNo. The
            // bool result is discarded, so a failure is only logged.
            string query = "UPDATE grupy_rabatowe_informacje SET profil_no = :profileNo where kontr_id = :kontrId AND profil_no <> :profileNo";
            var dp = _conn.GenerateDynamicParameters(new Dictionary<string, dynamic> { { "kontrId", contractorId }, { "profileNo", profileNo } });
            _conn.SafeCommandOperation(query, dp);
        }
    }
}
