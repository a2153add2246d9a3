/*
 * Records and reads article location history in PostgreSQL using two tables:
 * historia_lokalizacji_artykulu holds moves between locations, and
 * historia_stanu_lokalizacji_artykulu holds quantity changes per location, both filled from the
 * current rows of mag_lokalizacja. Write methods either use a PgSqlConnection passed in by the
 * caller or open their own through GetConnectionPostG, and most reject ids of 0 through
 * CheckParametersValue. Failures are logged through SVLog and reported as false rather than
 * thrown. Several inserts copy the newest history row for a warehouse and location. When no such
 * row exists, the code reads mag_lokalizacja and writes a first row with explicit values instead.
 * The read methods map joined rows, with user, article and location names, into model lists.
 */
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Models;
using System;
using System.Linq;
using Dapper;
using System.Collections.Generic;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Calls GetConnectionPostG unqualified whenever a method opens its own connection; methods
    /// taking a connection leave disposal to the caller.
    /// </summary>
    public class HistoriaLokalizacji : SVDBManager
    {
        /// <summary>
        /// Shared logger used by some catch blocks; others create a fresh SVLog. Both call
        /// ZapiszBlad with a method label, a text summary of the key ids and the exception.
        /// </summary>
        private readonly SVLog svLog;

        public HistoriaLokalizacji()
        {
            // The logger exists from construction, so every method can log without a null check.
            svLog = new SVLog();
        }

        // dodajemy rekordy do tabeli historia
        internal bool SaveHistoryOfArticlesLocalizationAndCount(PgSqlConnection conn, int artId, int magId, int userId, int locId, int defLoc, decimal oldCount, decimal newCount, DateTime data, LocationHistoryStatus locationHistoryStatus = LocationHistoryStatus.Default)
        {
            // Short-circuits: if artId, userId or locId is 0, nothing is written and false is
            // returned. magId and defLoc are not checked. The status goes to
            // AddNewCountArticleLocalization, which turns it into a text code through
            // DecodeStatus.
            return CheckParametersValue(new int[] { artId, userId, locId })
                        && AddNewCountArticleLocalization(conn, artId, magId, userId, locId, oldCount, newCount, defLoc, data, locationHistoryStatus);
        }

        internal bool SaveHistoryOfArticlesLocalizationOnly(PgSqlConnection conn, int artId, int magId, int userId, int oldLoc, int newLoc, int defLoc, DateTime data)
        {
            // Checks artId, userId and oldLoc for 0, but not newLoc, then writes one move row with
            // lokalizacja_zamknieta false. A defLoc of -1 becomes NULL in
            // AddNewArticleLocalization.
            return CheckParametersValue(new int[] { artId, userId, oldLoc })
                        && AddNewArticleLocalization(conn, artId, magId, userId, oldLoc, newLoc, false, defLoc, data);
        }

        public bool SaveHistoryOfArticlesLocalization(int artId, int magId, int userId, int locId, decimal newCount, int defLoc, PgSqlConnection conn = null)
        {
            // With no connection passed, the parameter itself is assigned one from
            // GetConnectionPostG, and the using block disposes it after the save. A connection
            // passed in stays open and belongs to the caller.
            if (conn == null)
            {
                using (conn = GetConnectionPostG())
                {
                    // conn is the first argument here, so overload resolution picks the
                    // PgSqlConnection-first overload below, not this method again.
                    return SaveHistoryOfArticlesLocalization(conn, artId, magId, userId, locId, newCount, defLoc);
                }
            }

            return SaveHistoryOfArticlesLocalization(conn, artId, magId, userId, locId, newCount, defLoc);
        }

        public bool SaveHistoryOfArticlesLocalization(PgSqlConnection conn, int artId, int magId, int userId, int locId, decimal newCount, int defLoc)
        {

            // Unlike the internal save methods, this checks magId instead of artId, so an artId of
            // 0 passes. The row is stamped with the current local time.
            return CheckParametersValue(new int[] { magId, userId, locId })
                && SaveNewCountForArticleInHistory(conn, artId, magId, userId, locId, newCount, defLoc, DateTime.Now);
        }

        public bool SaveNewDefaultLocalizationInHistory(PgSqlConnection conn, int locationId, int magId, int userId)
        {
            // Negative ids are rejected here as well as 0, which is stricter than
            // CheckParametersValue.
            if (locationId <= 0 || magId <= 0 || userId <= 0)
                return false;

            try
            {
                // Copies the newest row (by data_zmiany) for this warehouse and location. The copy
                // takes the given user, sets both previous and new location to
                // nowa_lokalizacja_id, sets lokalizacja_domyslna_id to locationId and sets the
                // current time. With no earlier history for the pair, it inserts zero rows.
                string query = @"insert into historia_lokalizacji_artykulu
                                (id, artykul_id, magazyn_id, uzytkownik_id, poprzednia_lokalizacja_id, nowa_lokalizacja_id, lokalizacja_zamknieta, lokalizacja_domyslna_id, data_zmiany)
	                              select  (nextval('historia_lokalizacji_artykulu_id_seq')), h.artykul_id, h.magazyn_id, :userId, h.nowa_lokalizacja_id, h.nowa_lokalizacja_id, lokalizacja_zamknieta, :lokId , :data 
	                                from historia_lokalizacji_artykulu h where h.magazyn_id = :magId and h.nowa_lokalizacja_id = :lokId 
	                                order by data_zmiany desc
	                                limit 1";

                using (PgSqlCommand command = new PgSqlCommand(query, conn))
                {
                    command.Parameters.AddWithValue("magId", magId);
                    command.Parameters.AddWithValue("lokId", locationId);
                    command.Parameters.AddWithValue("userId", userId);
                    command.Parameters.AddWithValue("data", DateTime.Now);

                    var ret = command.ExecuteNonQuery();
                    // Zero rows means the pair had no history, so a first row is built from
                    // mag_lokalizacja. PobierzLokalizacjeZHistorii fills artId and defLoc, which
                    // stay 0 if no row matches. AddNewArticleLocalization then writes a row with
                    // the location as both old and new, and the same copy query runs again so the
                    // default-location row lands on top of it.
                    if (ret == 0)
                    {
                        var artId = 0;
                        var defLoc = 0;
                        PobierzLokalizacjeZHistorii(conn, magId, locationId, ref artId, ref defLoc);

                        AddNewArticleLocalization(conn, artId, magId, userId, locationId, locationId, false, defLoc, DateTime.Now);

                        // The repeated copy runs on a separate connection from GetConnectionPostG,
                        // not on conn, and its row count is not looked at.
                        using (PgSqlConnection conn1 = GetConnectionPostG())
                        {
                            using (PgSqlCommand command1 = new PgSqlCommand(query, conn1))
                            {
                                command1.Parameters.AddWithValue("magId", magId);
                                command1.Parameters.AddWithValue("lokId", locationId);
                                command1.Parameters.AddWithValue("userId", userId);
                                command1.Parameters.AddWithValue("data", DateTime.Now);

                                command1.ExecuteNonQuery();
                            }
                        }

                    }

                    // Returns true both when the first copy succeeded and when the fallback ran;
                    // the return values of the fallback calls are not inspected.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step, the fallback included, end here. They are logged under
                // the label SaveNewDefaultLocalizationInDB, and the method returns false.
                SVLog svlog = new SVLog();

                svlog.ZapiszBlad("SaveNewDefaultLocalizationInDB",
                    string.Format("magId ={0}, lokalizacjaId {1} ", magId, locationId), ex);
                return false;
            }
        }

        private bool SaveNewCountForArticleInHistory(PgSqlConnection conn, int artId, int magId, int userId, int locId, decimal newCount, int defLoc, DateTime data)
        {
            // Copies the newest quantity row for this warehouse and location. Its nowa_ilosc
            // becomes poprzednia_ilosc and newCount becomes nowa_ilosc, while artykul_id and
            // lokalizacja_domyslna_id are kept from the copied row. For example, if the last row
            // ended at 5 and newCount is 3, the new row reads 5 to 3. The artId and defLoc
            // arguments only matter in the fallback.
            string query = @"insert into historia_stanu_lokalizacji_artykulu
                                    (id, artykul_id, magazyn_id, uzytkownik_id, lokalizacja_id, poprzednia_ilosc, nowa_ilosc, lokalizacja_domyslna_id, data_zmiany)
   										select (nextval('historia_stanu_lokalizacji_artykulu_id_seq')), 
                                         h.artykul_id, h.magazyn_id , :userId, h.lokalizacja_id, h.nowa_ilosc, :newCount, h.lokalizacja_domyslna_id, :date 
                                          from historia_stanu_lokalizacji_artykulu h where h.magazyn_id = :magId and h.lokalizacja_id = :lokId
                                          order by h.data_zmiany desc
                                          limit 1 ";

            using (PgSqlCommand command = new PgSqlCommand(query, conn))
            {
                command.Parameters.AddWithValue("userId", userId);
                command.Parameters.AddWithValue("newCount", newCount);
                command.Parameters.AddWithValue("magId", magId);
                command.Parameters.AddWithValue("lokId", locId);
                command.Parameters.AddWithValue("date", data);

                try
                {
                    // Zero rows inserted means no quantity history exists for this warehouse and
                    // location yet, so a first row must be written explicitly.
                    if (command.ExecuteNonQuery() == 0)
                    {
                        GetActualItemCountBasedOnWarehouseAndLocation(conn, artId, magId, locId);

                        // The first row has a NULL poprzednia_ilosc, uses the caller's artId and
                        // defLoc, and is stamped with DateTime.Now rather than the data argument.
                        // It gets the default status.
                        AddNewCountArticleLocalization(conn, artId, magId, userId, locId, null, newCount, defLoc, DateTime.Now);
                    }

                    // Returns true even when the fallback insert reported false; only an exception
                    // thrown from this block leads to false.
                    return true;
                }
                catch (Exception ex)
                {
                    svLog.ZapiszBlad("SaveNewCountForArticleInHistory",
                                        string.Format("mag_id = {0}, uzytkownikId {1} lokalizacja {2} ", magId, userId, locId) +
                                        string.Format("nowaIlosc = {0}, data: {1} ", newCount, data), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns stan_calkowity for one article, warehouse and location. It returns 0 when no row
        /// matches, when the value is NULL or does not parse, and when the query throws; a real
        /// stock of 0 looks the same.
        /// </summary>
        public decimal GetActualItemCountBasedOnWarehouseAndLocation(PgSqlConnection conn, int artId, int magId, int locId)
        {
            decimal oldCount = 0;
            try
            {
                string query = "select m.stan_calkowity from mag_lokalizacja m where m.art_id = :artId and m.mag_id = :magId and m.lokalizacja_id = :locId";

                using (var command = new PgSqlCommand(query, conn))
                {
                    command.Parameters.AddWithValue("artId", artId);
                    command.Parameters.AddWithValue("locId", locId);
                    command.Parameters.AddWithValue("magId", magId);

                    using (var dataReader = command.ExecuteReader())
                    {
                        // If several rows match, each Read overwrites oldCount, so the last row
                        // read wins. A NULL converts to text that fails to parse, so TryParse sets
                        // oldCount to 0.
                        while (dataReader != null && dataReader.Read())
                        {
                            decimal.TryParse(Convert.ToString(dataReader["stan_calkowity"]), out oldCount);
                        }
                    }
                }

                return oldCount;
            }
            catch (Exception ex)
            {
                svLog.ZapiszBlad("GetActualItemCount",
                                    string.Format("mag_id = {0}, artId {1} lokalizacjaId {2} ", magId, artId, locId), ex);
                return 0;
            }
        }

        /// <summary>
        /// Inserts one quantity row with explicit values. An oldCount of null is stored as NULL,
        /// which marks the first row for a location.
        /// </summary>
        private bool AddNewCountArticleLocalization(PgSqlConnection conn, int artId, int magId, int userId, int locId, decimal? oldCount,
                                                        decimal newCount, int defLoc, DateTime date, LocationHistoryStatus locationHistoryStatus = LocationHistoryStatus.Default)
        {
            // Only ReportMissingByTerminal maps to a different code; every other status, the
            // default included, is stored as AA.
            var status = DecodeStatus(locationHistoryStatus);

            // No column list is given, so the values must match the table's column order: id,
            // article, warehouse, user, location, old count, new count, default location, date,
            // status.
            string query = @"insert into historia_stanu_lokalizacji_artykulu
                                    values((nextval('historia_stanu_lokalizacji_artykulu_id_seq')), :artId, :magId ,:userId, :locId, :oldCount, :newCount, :defLoc, :date, :status)";

            using (PgSqlCommand command = new PgSqlCommand(query, conn))
            {
                command.Parameters.AddWithValue("artId", artId);
                command.Parameters.AddWithValue("magId", magId);
                command.Parameters.AddWithValue("userId", userId);
                command.Parameters.AddWithValue("locId", locId);
                command.Parameters.AddWithValue("oldCount", oldCount);
                command.Parameters.AddWithValue("newCount", newCount);
                command.Parameters.AddWithValue("defLoc", defLoc);
                command.Parameters.AddWithValue("date", date);
                command.Parameters.AddWithValue("status", status);

                try
                {
                    // The affected row count is ignored; any statement that runs without an
                    // exception returns true.
                    command.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    SVLog svlog = new SVLog();

                    svlog.ZapiszBlad("AddNewCountArticleLocalization w HistoriaLokalizacji",
                                        String.Format("art_id = {0}, użytkownikId {1} lokalizacja = {2}, magazynId: {3} data: {4} ",
                                                artId, userId, locId, magId, date), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts one move row with explicit values and no column list. The nine values must match
        /// the column order of historia_lokalizacji_artykulu.
        /// </summary>
        private bool AddNewArticleLocalization(PgSqlConnection conn, int artId, int magId, int userId, int oldLoc, int newLoc, bool isClosed, int defLoc, DateTime data)
        {
            string query = @"insert into historia_lokalizacji_artykulu
                                      values((nextval('historia_lokalizacji_artykulu_id_seq')), :artId, :magId, :userId, 
                                        :poprzedniaLokalizacja, :nowaLokalizacja, :lokZamk, :defLoc, :data)";

            PgSqlCommand command = new PgSqlCommand(query, conn);
            // -1 is the marker for no default location and is stored as NULL. Any other value, 0
            // included, is stored as given.
            var loc = defLoc != -1 ? defLoc : (int?)null;
            command.Parameters.AddWithValue("artId", artId);
            command.Parameters.AddWithValue("userId", userId);
            command.Parameters.AddWithValue("poprzedniaLokalizacja", oldLoc);
            command.Parameters.AddWithValue("nowaLokalizacja", newLoc);
            command.Parameters.AddWithValue("data", data);
            command.Parameters.AddWithValue("magId", magId);
            command.Parameters.AddWithValue("lokZamk", isClosed);
            command.Parameters.AddWithValue("defLoc", loc);

            try
            {
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                SVLog svlog = new SVLog();

                svlog.ZapiszBlad("AddNewArticleLocalization w HistoriaLokalizacji",
                                    String.Format("art_id = {0}, użytkownikId {1} stara lokalizacja = {2},", artId, userId, oldLoc) +
                                             string.Format(" nowa lokalizacja {0} data: {1} ", newLoc, data), ex);
                return false;

            }
        }

        /// <summary>
        /// Looks up the mag_lokalizacja row for a warehouse and location. It writes that row's
        /// art_id and the warehouse's default location (domyslna = 'T') into the ref arguments, and
        /// returns true only when a row was found.
        /// </summary>
        public bool PobierzLokalizacjeZHistorii(PgSqlConnection conn, int magId, int lokalizacjaId, ref int artId, ref int defLoc)
        {
            try
            {
                // The defLoc subquery is used as a value, so PostgreSQL raises an error if the
                // warehouse has more than one row with domyslna = 'T'. That error lands in the
                // catch, and the method returns false.
                string query = @"select m.lokalizacja_id, m.stan_calkowity, m.domyslna, m.art_id, (select lokalizacja_id 
					                        from mag_lokalizacja 
					                        where mag_id =:magId 
					                        and domyslna = 'T') as defLoc 					
                                            from mag_lokalizacja m
                                            where m.mag_id =:magId and m.lokalizacja_id = :lokId";

                using (var command = new PgSqlCommand(query, conn))
                {
                    command.Parameters.AddWithValue("magId", magId);
                    command.Parameters.AddWithValue("lokId", lokalizacjaId);

                    using (var dataReader = command.ExecuteReader())
                    {
                        // Only the first row is read. If several articles share the location,
                        // which art_id comes back depends on row order, since the query has no
                        // ORDER BY.
                        if (dataReader != null && dataReader.Read())
                        {
                            // A failed TryParse still writes 0 to the out target, so a NULL
                            // default location turns a caller's initial -1 into 0. When no row is
                            // found, both ref values are left unchanged.
                            int.TryParse(Convert.ToString(dataReader["defLoc"]), out defLoc);
                            int.TryParse(Convert.ToString(dataReader["art_id"]), out artId);
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                SVLog svlog = new SVLog();

                svlog.ZapiszBlad("PobierzLokalizacjeZHistorii",
                    string.Format("magId ={0}, lokalizacjaId {1} ", magId, lokalizacjaId), ex);
                return false;
            }
        }

        /// <summary>
        /// Returns every move row for the article across all warehouses, in no fixed order. On an
        /// exception the list stays empty, because it is only assigned after ToList finishes.
        /// </summary>
        public List<HistoryofArticleLocalization> ListOfArticleHistory(int artId)
        {
            var listToReturn = new List<HistoryofArticleLocalization>();

            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    // Dapper returns dynamic rows. NULL location ids become -1 and NULL location
                    // names become empty strings, so consumers never see nulls for those four
                    // fields.
                    listToReturn = conn.Query(
                                @"SELECT h.id, a.prefiks_indeks, u.nazwisko_imie, h.poprzednia_lokalizacja_id,                               
                                (case when h.poprzednia_lokalizacja_id is not null then (select nazwa from s_lokalizacja where lokalizacja_id = h.poprzednia_lokalizacja_id) else null end) as nazwa_poprzedniej_lokalizacji, 
                                h.nowa_lokalizacja_id,
                                (case when h.nowa_lokalizacja_id is not null then(select nazwa from s_lokalizacja where lokalizacja_id = h.nowa_lokalizacja_id) else null end)as nazwa_nowej_lokalizacji, 
                                h.data_zmiany, u.uzyt_id, u.nazwisko_imie, h.magazyn_id		
                                FROM historia_lokalizacji_artykulu h
                                left join uzytkownik u on u.uzyt_id = h.uzytkownik_id
                                left join artykul a on a.art_id = h.artykul_id
                                WHERE h.artykul_id = :artId", new { artId = artId }).Select(s => new HistoryofArticleLocalization
                                {
                                    PrefiksIndeks = s.prefiks_indeks,
                                    UzytkownikId = s.uzyt_id,
                                    PoprzedniaLokalizacjaId = s.poprzednia_lokalizacja_id != null ? s.poprzednia_lokalizacja_id : -1,
                                    NazwaPoprzedniejLokalizacji = s.nazwa_poprzedniej_lokalizacji != null ? s.nazwa_poprzedniej_lokalizacji : "",
                                    NowaLokalizacjaId = s.nowa_lokalizacja_id != null ? s.nowa_lokalizacja_id : -1,
                                    NazwaNowejLokalizacji = s.nazwa_nowej_lokalizacji != null ? s.nazwa_nowej_lokalizacji : "",
                                    DataWpisu = s.data_zmiany,
                                    UzytkownikNazwa = s.nazwisko_imie,
                                    MagId = s.magazyn_id
                                }).ToList();

                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers cannot tell a failure from an
                // article with no history.
                svLog.ZapiszBlad("GetListOfHistoryArticleLocalization w HistoriaLokalizacji",
                                    String.Format("art_id = {0}", artId), ex);
            }

            return listToReturn;
        }

        /// <summary>
        /// magazynId is compared with s_lokalizacja.nr_magazynu of the history row's location, not
        /// with h.magazyn_id.
        /// </summary>
        public List<HistoryChangesInArticleCount> GetListOfArticleCountChanges(int artId, int magazynId)
        {
            var itemToReturn = new List<HistoryChangesInArticleCount>();

            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    // s_lokalizacja is left-joined, but the WHERE on mag.nr_magazynu drops history
                    // rows whose location has no s_lokalizacja entry.
                    string query = @"select h.id, a.prefiks_indeks, u.nazwisko_imie, h.uzytkownik_id, mag.nazwa, h.lokalizacja_id, h.poprzednia_ilosc, h.nowa_ilosc, h.lokalizacja_domyslna_id,
                                    (select nazwa from s_lokalizacja where lokalizacja_id = h.lokalizacja_domyslna_id) as nazwa_lokalizacji_domyslna, 
                                    h.magazyn_id, h.data_zmiany  
                                    FROM historia_stanu_lokalizacji_artykulu h
                                    left join uzytkownik u on u.uzyt_id = h.uzytkownik_id
                                    left join s_lokalizacja mag on mag.lokalizacja_id = h.lokalizacja_id
                                    left join artykul a on a.art_id = h.artykul_id
                                    WHERE h.artykul_id = :artId
                                    AND mag.nr_magazynu = :magazynId";


                    var command = new PgSqlCommand(query, conn);
                    command.Parameters.Add("artId", artId);
                    command.Parameters.Add("magazynId", magazynId);

                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            decimal? previousCount;

                            // Ordinal 6 is poprzednia_ilosc in the select list (id,
                            // prefiks_indeks, nazwisko_imie, uzytkownik_id, nazwa, lokalizacja_id,
                            // poprzednia_ilosc), so this index must change if columns are added
                            // ahead of it. A NULL here marks a first row.
                            if (!dataReader.IsDBNull(6))
                            {
                                previousCount = Convert.ToDecimal(dataReader["poprzednia_ilosc"]);
                            }
                            else
                            {
                                previousCount = null;
                            }

                            // A NULL lokalizacja_domyslna_id is returned as -1.
                            itemToReturn.Add(new HistoryChangesInArticleCount
                            {
                                PrefiksIndeks = Convert.ToString(dataReader["prefiks_indeks"]),
                                UzytkownikId = Convert.ToInt32(dataReader["uzytkownik_id"]),
                                LokalizacjaId = Convert.ToInt32(dataReader["lokalizacja_id"]),
                                NazwaLokalizacji = Convert.ToString(dataReader["nazwa"]),
                                PoprzedniaIlosc = previousCount,
                                NowaIlosc = Convert.ToDecimal(dataReader["nowa_ilosc"]),
                                UzytkownikNazwa = Convert.ToString(dataReader["nazwisko_imie"]),
                                DomyslnaLokalizacja = dataReader["lokalizacja_domyslna_id"] == DBNull.Value ? -1 : Convert.ToInt32(dataReader["lokalizacja_domyslna_id"]),
                                NazwaDomyslnejLokalizacji = Convert.ToString(dataReader["nazwa_lokalizacji_domyslna"]),
                                MagId = Convert.ToInt32(dataReader["magazyn_id"]),
                                DataWpisu = Convert.ToDateTime(dataReader["data_zmiany"])
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows are added one by one, so after an exception the caller gets the rows read
                // before the failure.
                svLog.ZapiszBlad("GetListOfArticleCountChanges w HistoriaLokalizacji",
                                   String.Format("art_id = {0} ", artId), ex);
            }

            return itemToReturn;
        }

        // sprawdza poprawnoœci przekazanych wartoœci parametrów int
        private bool CheckParametersValue(int[] intParam)
        {
            // Only 0 is rejected: negative ids pass, and an empty array returns true.
            foreach (var i in intParam)
            {
                if (i == 0)
                {
                    return false;
                }
            }

            return true;
        }

        public bool AddToHitoryState(int locationID, int userID)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // For every article row at the location in mag_lokalizacja, writes a quantity row
                // going from stan_calkowity to 0. Each row has status AA, the time now(), and the
                // warehouse's default location from a value subquery, which errors if a warehouse
                // has several rows marked 'T'.
                string query = @"insert into historia_stanu_lokalizacji_artykulu
                (id, artykul_id, magazyn_id, uzytkownik_id, lokalizacja_id, poprzednia_ilosc, nowa_ilosc, lokalizacja_domyslna_id, data_zmiany, status)
                SELECT nextval('historia_stanu_lokalizacji_artykulu_id_seq'), mag.art_id, mag.mag_id, :userID , mag.lokalizacja_id, mag.stan_calkowity,0,
                (select lokalizacja_id from mag_lokalizacja where mag_id= mag.mag_id  and domyslna = 'T') as domyslna,
                now(), 'AA'
                FROM mag_lokalizacja mag
                WHERE mag.lokalizacja_id = :locationID";


                var command = new PgSqlCommand(query, conn);
                command.Parameters.Add("userID", userID);
                command.Parameters.Add("locationID", locationID);
                try
                {
                    // The row count is not checked, so a location with no article rows still
                    // returns true.
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    SVLog svlog = new SVLog();

                    svlog.ZapiszBlad("AddToHitoryState", " lokalizacja ID=" + locationID.ToString(), ex);
                    return false;
                }
                return true;
            }
        }

        public bool AddHisoryForWarehouse(int warehouseID, int userID)
        {
            // Works on a warehouse number: for each article row with zero stock that is not the
            // default row, in locations of that warehouse with komis = 'N', it writes a move from
            // the location to NULL.
            var query = @"insert into historia_lokalizacji_artykulu
                (id,artykul_id,magazyn_id, uzytkownik_id, poprzednia_lokalizacja_id, nowa_lokalizacja_id, lokalizacja_zamknieta, lokalizacja_domyslna_id, data_zmiany)
                SELECT nextval('historia_lokalizacji_artykulu_id_seq'), mag.art_id, mag.mag_id, :userID , mag.lokalizacja_id, NULL,'0' ,
                (select lokalizacja_id from mag_lokalizacja where mag_id= mag.mag_id  and domyslna = 'T') as domyslna,
                now() from s_lokalizacja sl, mag_lokalizacja mag
                where sl.lokalizacja_id = mag.lokalizacja_id
                and sl.nr_magazynu = :paramID
                and komis = 'N'
                and mag.domyslna = 'N'
                and mag.stan_calkowity = 0 ";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                var command = new PgSqlCommand(query, conn);
                command.Parameters.Add("userID", userID);
                command.Parameters.Add("paramID", warehouseID);

                try
                {
                    // All matching rows are inserted by one statement, so they are either all
                    // written or, on an error, none.
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    SVLog svlog = new SVLog();

                    svlog.ZapiszBlad("AddHistory", " magazyn ID=" + warehouseID.ToString(), ex);
                    return false;
                }
                return true;
            }
        }

        public bool AddHistoryForLocation(int locationID, int userID)
        {
            // Same move-to-NULL record as the warehouse variant, but for every article row at one
            // location, with no stock, default or komis filter.
            string query = @"insert into historia_lokalizacji_artykulu
                (id, artykul_id, magazyn_id, uzytkownik_id, poprzednia_lokalizacja_id, nowa_lokalizacja_id, lokalizacja_zamknieta, lokalizacja_domyslna_id, data_zmiany)
                SELECT nextval('historia_lokalizacji_artykulu_id_seq'), mag.art_id, mag.mag_id, :userID , mag.lokalizacja_id, NULL,'0' ,
                (select lokalizacja_id from mag_lokalizacja where mag_id = mag.mag_id  and domyslna = 'T') as domyslna,
                now() FROM mag_lokalizacja mag WHERE mag.lokalizacja_id = :paramID";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                var command = new PgSqlCommand(query, conn);
                command.Parameters.Add("userID", userID);
                command.Parameters.Add("paramID", locationID);

                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    SVLog svlog = new SVLog();

                    svlog.ZapiszBlad("AddHistory", " lokalizacja ID=" + locationID.ToString(), ex);
                    return false;
                }
                return true;
            }
        }

        public bool AddHistoryForLocalisationWhileDeletingArticlesWithZero(int locationID, int userID)
        {


            // Selects the same rows as the warehouse variant's filters, limited to one location.
            // The inserts are then issued one per row instead of in a single statement.
            string query = @"select magl.mag_id, magl.art_id
                                        from s_lokalizacja sl, mag_lokalizacja magl
                                        where sl.lokalizacja_id = magl.lokalizacja_id
                                        and magl.lokalizacja_id = :locationID 
                                        and magl.stan_calkowity = 0
                                        and magl.domyslna = 'N'
                                        and sl.komis = 'N'";
            string query2 = @"insert into historia_lokalizacji_artykulu
                (id, artykul_id, magazyn_id, uzytkownik_id, poprzednia_lokalizacja_id, nowa_lokalizacja_id, lokalizacja_zamknieta, lokalizacja_domyslna_id, data_zmiany)
                SELECT nextval('historia_lokalizacji_artykulu_id_seq'), :artID, :magID, :userID , :lokalizacjaID, NULL, '0',
                (select lokalizacja_id from mag_lokalizacja where mag_id = :magID  and domyslna = 'T') as domyslna,
                now()";
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    PgSqlDataReader dataReader = new PgSqlCommand(query, conn)
                    {
                        Parameters =
                    {
                        {"locationID", locationID}
                    }
                    }.ExecuteReader();
                    // A location with no matching rows skips the loop and returns true with
                    // nothing written.
                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            // One insert per row read. Each insert is its own statement, so if one
                            // throws, the rows already inserted stay and the method returns false.
                            new PgSqlCommand(query2, conn)
                            {
                                Parameters =
                                {
                                    {"artID",  dataReader["art_id"].ToInt()},
                                    {"magID", dataReader["mag_id"].ToInt()},
                                    {"userID", userID},
                                    { "lokalizacjaID", locationID}
                                }
                            }
                            .ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    SVLog svlog = new SVLog();

                    svlog.ZapiszBlad("AddHistory", " lokalizacja ID=" + locationID.ToString(), ex);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Maps the enum to the text code stored in the status column of
        /// historia_stanu_lokalizacji_artykulu.
        /// </summary>
        public string DecodeStatus(LocationHistoryStatus locationHistoryStatus)
        {
            string statusToReturn = "AA";

            if (locationHistoryStatus == LocationHistoryStatus.ReportMissingByTerminal)
            {
                statusToReturn = "ZB";
            }
            else
            {
                statusToReturn = "AA";
            }

            return statusToReturn;
        }

        public bool RemoveArticleFromLocation(Article article, int locationId, int userId)
        {
            // Writes a move from locationId to NULL for this article and warehouse, but only when
            // mag_lokalizacja has a row for all three. Otherwise the SELECT is empty and nothing
            // is inserted.
            var queryForHistory = @"INSERT INTO historia_lokalizacji_artykulu
                (id, artykul_id, magazyn_id, uzytkownik_id, poprzednia_lokalizacja_id, nowa_lokalizacja_id, lokalizacja_zamknieta, lokalizacja_domyslna_id, data_zmiany)
                SELECT NEXTVAL('historia_lokalizacji_artykulu_id_seq'), :artId, :warehouseId, :userId , mag.lokalizacja_id, NULL,'0',
                (SELECT lokalizacja_id FROM mag_lokalizacja WHERE mag_id = mag.mag_id  and domyslna = 'T') AS domyslna,
                now() FROM mag_lokalizacja mag WHERE mag.lokalizacja_id = :locationId AND mag.art_id = :artId AND mag.mag_id = :warehouseId";

            try
            {
                using (var conn = GetConnectionPostG())
                {
                    decimal kurwaMac;

                    // Stan_Calkowity is text; if it does not parse, the value is 0 and the
                    // quantity record below is skipped.
                    decimal.TryParse(article.Stan_Calkowity, out kurwaMac);

                    conn.Query(queryForHistory, new
                    {
                        ArtId = article.ArtID,
                        WarehouseId = article.MagID,
                        LocationId = locationId,
                        UserId = userId,
                    });

                    // Only positive stock gets a quantity record. For example, a stock of "3"
                    // writes a row ending at 0, with the previous count copied from the last
                    // history row.
                    if (kurwaMac > 0)
                    {
                        int defLoc = -1;
                        int artId = -1;
                        // This call fills defLoc, which SaveNewCountForArticleInHistory only uses
                        // when the location has no quantity history yet. Per the TryParse behavior
                        // above, a NULL default turns -1 into 0.
                        PobierzLokalizacjeZHistorii(conn, article.MagID, locationId, ref artId, ref defLoc);

                        // The new count is 0. The boolean result is not checked, so the method
                        // returns true even if this step logged a failure.
                        SaveNewCountForArticleInHistory(conn, article.ArtID, article.MagID, userId, locationId, 0, defLoc, DateTime.Now);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either step are logged here with the article, warehouse,
                // location and user ids, and the method returns false.
                SVLog svlog = new SVLog();

                svlog.ZapiszBlad("RemoveArticleFromLocation",
                    string.Format("ArtykułID {0}, MagazynID {1}, LokalizacjaID {2}, UżytkownikID {3}",
                    article.ArtID, article.MagID, locationId, userId), ex);
                return false;
            }
        }
    }
}
