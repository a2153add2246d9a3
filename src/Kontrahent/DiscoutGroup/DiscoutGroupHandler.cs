/*
 * Reads and writes per-contractor discount rates in rabat_ksztaltowanieceny. Each row is keyed by
 * contractor id and a DiscoutGroupPosition serialized to JSON with Json.NET. Every operation opens
 * its own connection from the injected IConnectionHandler and runs SQL through Dapper, either
 * directly or through QueryAndCommandHelper. Single edits choose between insert, update and
 * delete, and an insert or update can also append a row to historia_rabat_ksztaltowanie_ceny.
 * Reads join the latest history row back in, and bulk saves are split into multi-row inserts of at
 * most 200 rows. Most lookups compare the serialized position as text, so every caller must
 * serialize positions the same way.
 */
using Dapper;
using SelroTro.MotoDB.GrupyRabatowe;
using SelroTro.MotoDB.Kontrahent.Models;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelroTro.MotoDB.Kontrahent.DiscoutGroup
{
    /// <summary>
    /// Holds no state besides the connection handler, so calls do not depend on one another's
    /// order.
    /// </summary>
    public class DiscoutGroupHandler : Abstract.IDiscoutModificationHandler
    {
        /// <summary>
        /// Used by the interpolated queries; several other queries spell the same table name
        /// literally, so renaming the table means changing both forms.
        /// </summary>
        public const string table = "rabat_ksztaltowanieceny";

        private readonly IConnectionHandler _conn;

        public DiscoutGroupHandler(IConnectionHandler conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// Returns the percentage for one contractor and position. The position is serialized and
        /// compared to nr_grupy_rabatowej as text, so only a row stored with an identical JSON
        /// string matches.
        /// </summary>
        public decimal GetContractorDiscout(int contractorId, DiscoutGroupPosition position)
        {
            decimal discout = 0;
            try
            {
                string query = "SELECT rabat_procentowy FROM rabat_ksztaltowanieceny " +
                    "WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :discoutGroup ";

                using (var conn = _conn.Open())
                {
                    // A missing row or a NULL rate both yield 0. QuerySingleOrDefault still throws
                    // if the contractor has more than one matching row.
                    discout = conn.QuerySingleOrDefault<decimal?>(query, new
                    {
                        contractorId,
                        discoutGroup = JsonConvert.SerializeObject(position)
                    }) ?? 0;
                }
            }
            catch (Exception ex)
            {
                // Logs the failure and rethrows it, so callers still see the exception.
                new SVLog().ZapiszBlad("GetContractorDiscout", "Pobranie rabatu kontrahenta.", ex);
                throw ex;
            }
            return discout;
        }

        /// <summary>
        /// Inserts by position, with no column list, so the values must follow the table's column
        /// order: contractor id, position JSON, percentage, then the special-rate flag.
        /// </summary>
        public void AddNewContractorDiscout(ContractorDiscout cd)
        {
            // The flag is stored as 'T' or 'N'. GetAllContractorDiscouts reads back only 'T' as
            // true.
            string specialRate = (cd.SpecialRate) ? "T" : "N";
            string query = $"INSERT INTO {table} VALUES ({cd.ContractorId}, :dg, :percent, '{specialRate}') ;";
            try
            {
                using (var conn = _conn.Open())
                {
                    conn.Execute(query, new
                    {
                        dg = JsonConvert.SerializeObject(cd.DiscoutPosition),
                        percent = cd.DiscoutPercentageValue,
                    });
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("AddNewContractorDiscout", "Dodanie nowego rabatu dla kontrahenta.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the single row whose stored JSON equals the serialized position.
        /// EditContractorDiscoutValue also uses it when a discount stops being individual.
        /// </summary>
        public void RemoveContractorDiscoutGroup(int contractorId, DiscoutGroupPosition discoutPosition)
        {
            string query = "DELETE FROM rabat_ksztaltowanieceny WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :discoutPosition";
            DynamicParameters dp = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>()
            {
                {"contractorId", contractorId},
                {"discoutPosition", JsonConvert.SerializeObject(discoutPosition)}
            });
            QueryAndCommandHelper.SafeCommandOperation(_conn, query, dp);
        }

        /// <summary>
        /// Returns every discount row of the contractor, each joined to the history row with the
        /// latest data_zmiany for the same contractor and position, plus that user's name. The
        /// joins are LEFT joins, so a discount with no history still appears, with null history
        /// fields. If two history rows share the latest date, the discount appears once for each of
        /// them.
        /// </summary>
        public IList<ContractorDiscout> GetAllContractorDiscouts(int contractorId)
        {
            IList<ContractorDiscout> merged = new List<ContractorDiscout>();
            try
            {
                string gatheringQuery = $"SELECT r_k.kurs_specjalny, r_k.rabat_procentowy, r_k.nr_grupy_rabatowej, " +
                     $"h_r_k_c.id, h_r_k_c.uzyt_id, u.nazwisko_imie, h_r_k_c.rabat_stan_poprzedni_procent, h_r_k_c.data_zmiany " +
                     $"FROM rabat_ksztaltowanieceny r_k " +
                     $"LEFT JOIN historia_rabat_ksztaltowanie_ceny h_r_k_c " +
                     $"on r_k.kontr_id = h_r_k_c.kontr_id and r_k.nr_grupy_rabatowej = h_r_k_c.nr_grupy_rabatowej " +
                     $"AND h_r_k_c.data_zmiany = (select max(data_zmiany) from historia_rabat_ksztaltowanie_ceny " +
                     $"where r_k.kontr_id = kontr_id and r_k.nr_grupy_rabatowej = nr_grupy_rabatowej )" +
                     $"LEFT JOIN uzytkownik u on u.uzyt_id = h_r_k_c.uzyt_id " +
                     $"WHERE r_k.kontr_id = :contractorId";
                using (var conn = _conn.Open())
                {
                    // The history and user columns are cast to nullable types because the LEFT
                    // joins can leave them null. rabat_procentowy comes from the main table and is
                    // cast to a plain decimal.
                    merged = conn.Query(gatheringQuery, new
                    {
                        contractorId
                    }).Select(s => new ContractorDiscout()
                    {
                        ContractorId = contractorId,
                        SpecialRate = (s.kurs_specjalny == "T") ? true : false,
                        DiscoutPercentageValue = (decimal)s.rabat_procentowy,
                        DiscoutPosition = JsonConvert.DeserializeObject<DiscoutGroupPosition>(s.nr_grupy_rabatowej),
                        DateOfLastChangeToDiscountGroupValue = (DateTime?)s.data_zmiany,
                        PreviousDiscountPercentageValue = (decimal?)s.rabat_stan_poprzedni_procent,
                        UserWhoMadeChangeToDiscountGroupValueId = (int?)s.uzyt_id,
                        UserWhoMadeLastChangeToDiscountGroupSurnameName = (string)s.nazwisko_imie,
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. Because merged is assigned only after ToList
                // completes, a failure returns the empty list.
                new SVLog().ZapiszBlad("GetAllContractorDiscouts", "Pobranie wszystkich rabatow kontrahenta.", ex);
            }
            return merged;
        }

        /// <summary>
        /// Writes the list as multi-row inserts of at most 200 rows, each batch on its own
        /// connection. For example, 450 items give i = 0, 200 and 400, which yields batches of 200,
        /// 200 and 50. Batches already executed stay written if a later one throws. Exactly 200
        /// items take the single-insert branch, and an empty list writes nothing.
        /// </summary>
        public void SaveContractorPositions(IList<ContractorDiscout> discouts)
        {
            try
            {
                if (discouts.Count > 200)
                {
                    for (int i = 0; i < discouts.Count; i += 200)
                    {
                        string query;
                        DynamicParameters dp;
                        query = GenerateInsertCommand(discouts.Skip(i).Take(200).ToList(), out dp);
                        using (var conn = _conn.Open())
                        {
                            conn.Execute(query, dp);
                        }
                    }
                }
                else if (discouts.Count > 0)
                {
                    string query;
                    DynamicParameters dp;
                    query = GenerateInsertCommand(discouts, out dp);
                    using (var conn = _conn.Open())
                    {
                        conn.Execute(query, dp);
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions reach the caller unlogged, unlike in the other methods.
                throw;
            }
        }

        /// <summary>
        /// Builds one INSERT with a VALUES tuple per item. Parameter names carry the item index so
        /// rows do not collide, which means four parameters per row and 800 for a full batch.
        /// Callers pass only non-empty lists.
        /// </summary>
        private string GenerateInsertCommand(IList<ContractorDiscout> merged, out DynamicParameters dp)
        {
            dp = new DynamicParameters();
            StringBuilder sb = new StringBuilder();

            sb.Append($"INSERT INTO {table} VALUES ");

            for (int i = 0; i < merged.Count; i++)
            {
                var cd = merged[i];
                string specialRate = (cd.SpecialRate) ? "T" : "N";
                // For two items this produces " (:contrId0, :unit0, :discout0, :rate0 ),
                // (:contrId1, :unit1, :discout1, :rate1 ), " after "VALUES ".
                sb.Append($" (:contrId{i}, :unit{i}, :discout{i}, :rate{i} ), ");
                dp.Add($"contrId{i}", merged[i].ContractorId);
                dp.Add($"unit{i}", JsonConvert.SerializeObject(merged[i].DiscoutPosition));
                dp.Add($"discout{i}", merged[i].DiscoutPercentageValue);
                dp.Add($"rate{i}", specialRate);
            }
            // Each tuple ends with "), ", so the last comma sits two characters from the end.
            // Removing only that comma leaves a harmless trailing space.
            sb.Remove(sb.Length - 2, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Checks whether a row exists, then picks one of three paths. A missing row with
        /// IndividualDiscout set is inserted, and kurs_specjalny is left to the table default. When
        /// IndividualDiscout is not set, the row is deleted whether or not it exists, and false is
        /// returned. Otherwise the existing row is updated. The insert and update paths return the
        /// helper's result and then try to write a history row.
        /// </summary>
        public bool EditContractorDiscoutValue(ContractorDiscout position)
        {
            bool value = false;
            string selectQuery = $"SELECT EXISTS (SELECT * FROM {table} WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :dgp)";
            DynamicParameters dp = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>()
            {
                { "contractorId", position.ContractorId },
                {"dgp", JsonConvert.SerializeObject(position.DiscoutPosition)}
            });
            bool result = QueryAndCommandHelper.SingleQueryResult<bool>(_conn, selectQuery, dp);
            // The rate is added only after the existence check, and the same parameter set then
            // serves the insert and the update.
            dp.Add("value", position.DiscoutPercentageValue);
            if (!result && position.IndividualDiscout)
            {
                string query = $"INSERT INTO {table} (kontr_id, nr_grupy_rabatowej, rabat_procentowy) VALUES(:contractorId, :dgp, :value)";
                value = QueryAndCommandHelper.SafeCommandOperation(_conn, query, dp);

                InsertHistoryRecordWhenDiscountWasChanged(position);
            }
            else if (!position.IndividualDiscout)
            {
                RemoveContractorDiscoutGroup(position.ContractorId, position.DiscoutPosition);
            }
            else
            {
                string query = $"UPDATE {table} SET rabat_procentowy = :value WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :dgp";
                value = QueryAndCommandHelper.SafeCommandOperation(_conn, query, dp);

                InsertHistoryRecordWhenDiscountWasChanged(position);
            }
            return value;
        }

        /// <summary>Zapis historii ksztaltowania ceny kontrahenta</summary>
        /// <param name="position">Pozycje grupy rabatowej</param>
        private void InsertHistoryRecordWhenDiscountWasChanged(ContractorDiscout position)
        {
            // Writes history only when the caller supplied the previous percentage, so a change
            // without one leaves no trace in historia_rabat_ksztaltowanie_ceny.
            if (!position.PreviousDiscountPercentageValue.HasValue)
            {
                return;
            }
            // The user id and the change date are taken from the position object, not generated by
            // the database.
            string query = "insert into historia_rabat_ksztaltowanie_ceny (kontr_id, nr_grupy_rabatowej, uzyt_id, " +
                "rabat_stan_poprzedni_procent, data_zmiany) values (:contractorId, :dgp, :userId, :previousDiscountPercentageValue, :dateOfLastChangeToDiscountGroupValue)";
            DynamicParameters dp = QueryAndCommandHelper.GenerateDynamicParameters(_conn,
                new Dictionary<string, object>() {
                        {"contractorId", position.ContractorId },
                        {"dgp", JsonConvert.SerializeObject(position.DiscoutPosition)},
                        {"userId", position.UserWhoMadeChangeToDiscountGroupValueId},
                        {"previousDiscountPercentageValue", position.PreviousDiscountPercentageValue},
                        {"dateOfLastChangeToDiscountGroupValue", position.DateOfLastChangeToDiscountGroupValue},
                });
            QueryAndCommandHelper.SafeCommandOperation(_conn, query, dp);
        }

        /// <summary>Ustawia wartość dla wszystkich pod-grup dla danego kontrahenta</summary>
        /// <param name="dgp">Pozycja grupy rabatowej</param>
        /// <param name="value">Nowa wartość rabatu</param>
        /// <param name="forAllSubgroups">Flaga oznaczająca czy ma być ustawiona nowa wartość dla wszystkich pod-grup</param>
        /// <param name="contractorId">Id kontrahenta</param>
        public bool SetValueForAllChildren(DiscoutGroupPosition dgp, string value, bool forAllSubgroups, int contractorId)
        {
            bool result = false;
            try
            {
                decimal val;
                // Text that fails to parse throws, so the rates stay as they are and false is returned.
                val = decimal.Parse(value);

                if (forAllSubgroups)
                {
                    UpdatePositionAndChildrenPositions(dgp, contractorId, val);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("SetValueForAllChildren", "Zapisanie nowych wartosci dla podgrup", ex);
            }
            return result;
        }

        /// <summary>
        /// Opens a connection and executes the update built for the position and its subgroups.
        /// </summary>
        private void UpdatePositionAndChildrenPositions(DiscoutGroupPosition dgp, int contractorId, decimal newValue)
        {
            using (var conn = _conn.Open())
            {
                string query = GenerateQueryForSetValueForAllChildren(dgp, contractorId, newValue, out DynamicParameters dp);
                conn.Execute(query, dp);
            }
        }

        /// <summary>Generuje zapytanie patrzac na pole pozycji obielktu DiscoutGroupPosition</summary>
        /// <param name="dgp">Obiekt grupy rabatowej</param>
        /// <param name="contractorId">Id kontrahenta</param>
        /// <param name="newValue">Nowa wartosc rabatu</param>
        /// <param name="dp">Parametry</param>
        private string GenerateQueryForSetValueForAllChildren(DiscoutGroupPosition dgp, int contractorId, decimal newValue, out DynamicParameters dp)
        {
            dp = new DynamicParameters();
            string query = $"UPDATE rabat_ksztaltowanieceny SET rabat_procentowy = :newValue " +
                $"WHERE kontr_id = :contrId AND nr_grupy_rabatowej ->> 'DiscoutGroupId' = :dg ";
            dp.Add("dg", dgp.DiscoutGroupId.ToString());
            dp.Add("contrId", contractorId);
            dp.Add("newValue", newValue);

            if (dgp.SubGroupId > 0)
            {
                query += "AND nr_grupy_rabatowej ->> 'SubGroupId' = :sg ";
                dp.Add("sg", dgp.SubGroupId.ToString());
            }

            if (dgp.RotationId > 0)
            {
                query += "AND nr_grupy_rabatowej ->> 'RotationId' = :rot ";
                dp.Add("rot", dgp.RotationId.ToString());
            }

            if (dgp.PriceIntervalId > 0)
            {
                query += "AND nr_grupy_rabatowej ->> 'PriceIntervalId' = :pi ";
                dp.Add("pi", dgp.PriceIntervalId.ToString());
            }
            return query;
        }

        /// <summary>Pobranie pozycji z wlaczona opcja dla wszystkich podgrup</summary>
        /// <param name="contractorId">Id kontrahenta</param>
        public List<DiscoutGroupPosition> GetPositionWithForAllOption(int contractorId)
        {
            List<DiscoutGroupPosition> result = new List<DiscoutGroupPosition>();
            try
            {
                using (var conn = _conn.Open())
                {
                    string query = $"SELECT nr_grupy_rabatowej FROM rabat_ksztaltowanieceny " +
                        $"WHERE kontr_id = :contractorId " +
                        $"AND dla_podgrup = 'T' ";
                    conn.Query(query, new
                    {
                        contractorId
                    }).ToList().ForEach(f =>
                    {
                        result.Add(DiscoutGroupPosition.CreateFromDynamic(f.nr_grupy_rabatowej));
                    });
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("GetPositionWithForAllOption", "Pobieranie pozycji z tabeli rabat_ksztaltowanieceny", ex);
            }
            return result;
        }
    }
}
