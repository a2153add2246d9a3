/*
 * Reads and writes warehouse stock data in PostgreSQL through connections from GetConnectionPostG.
 * This covers magazyn rows per article and warehouse number, per-location totals in
 * mag_lokalizacja, and lookups of warehouses, branches, storekeepers, transport lists and release
 * documents. Three public write methods open their own connection and transaction and report the
 * outcome as a char: 'o' on success, or 'b' after a rollback and a logged error, rather than
 * throwing. Updates collect the changed columns and hand them to SVHistoria so each change is
 * recorded against a user id. The delete and copy helpers take an existing connection, or open and
 * close their own when given null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.Ogolne;
using System.Data;
using Dapper;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
    public partial class SVMagazyn : SVDBManager
    {
        /// <summary>
        /// Endpoint służący do dodawania danych magazynowych dla art_id - szczególnie pomocny przy tworzeniu lub importowaniu Towaru
        /// </summary>
        public char ZapiszDaneMagazynowe(List<string> ListaInsert, int nr_mag, int art_id)
        {
            // Each ListaInsert entry has the form "column|value|type". Column names are joined
            // into the column list and values are bound as parameters, so one row for art_id in
            // warehouse nr_mag is inserted by a single statement. Example:
            // ["stan_minimalny|2,5|f", "lokalizacja|A1|s"] yields "insert into magazyn
            // (nr_magazynu,art_id,stan_minimalny,lokalizacja) values (:nrm,:aid,cast(:w0 as
            // numeric),:w1)" with w0 = "2.5" and w1 = "A1".
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string query = "insert into magazyn (nr_magazynu,art_id,";

                foreach (string kolumna in ListaInsert)
                {
                    // Each raw entry is passed to SprawdzSQLInjection before its column name is
                    // spliced into the SQL text.
                    SprawdzSQLInjection(kolumna);

                    string[] wartosc = kolumna.Split('|');
                    query += wartosc[0] + ',';
                }

                // Drops the trailing comma. With an empty list this removes the comma after
                // art_id, and the later trim does the same after :aid, so the statement still
                // inserts just the warehouse number and the article.
                query = query.Substring(0, query.Length - 1);

                query += ") values (:nrm,:aid,";

                Dictionary<string, string> wartosciParametrow = new Dictionary<string, string>();

                foreach (string kolumna in ListaInsert)
                {
                    string[] wartosc = kolumna.Split('|');
                    // Parameter names come from the dictionary's current count, giving w0, w1 and
                    // so on in entry order, so they stay unique even if two entries name the same
                    // column.
                    string nazwaParametru = "w" + wartosciParametrow.Count.ToString();
                    // Types "s" and "c" are bound as text. For "f", commas become dots before the
                    // numeric cast, so a decimal written with a comma parses. "i" is cast to
                    // numeric unchanged.
                    if (wartosc[2] == "s" || wartosc[2] == "c")
                    {
                        query += ":" + nazwaParametru + ",";
                        wartosciParametrow.Add(nazwaParametru, wartosc[1]);
                    }
                    if (wartosc[2] == "f")
                    {
                        query += "cast(:" + nazwaParametru + " as numeric),";
                        wartosciParametrow.Add(nazwaParametru, wartosc[1].Replace(',', '.'));
                    }
                    if (wartosc[2] == "i")
                    {
                        query += "cast(:" + nazwaParametru + " as numeric),";
                        wartosciParametrow.Add(nazwaParametru, wartosc[1]);
                    }
                }
                query = query.Substring(0, query.Length - 1);

                query += ")";

                PgSqlCommand comm = new PgSqlCommand(query, conn);
                comm.Parameters.AddWithValue("nrm", nr_mag);
                comm.Parameters.AddWithValue("aid", art_id);
                foreach (KeyValuePair<string, string> parametr in wartosciParametrow)
                {
                    comm.Parameters.AddWithValue(parametr.Key, parametr.Value);
                }
                // Only the insert runs between BeginTransaction and Commit. Any exception rolls it
                // back, is logged with the warehouse number and article, and makes the method
                // return 'b'.
                PgSqlTransaction transaction = conn.BeginTransaction();

                try
                {
                    comm.ExecuteNonQuery();
                    transaction.Commit();
                    return 'o';
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    SVLog l = new SVLog();
                    l.ZapiszBlad("ZapiszDaneMagazynowe", "numer magazynu = " + nr_mag.ToString() + "; art_id = " + art_id.ToString(), ex);
                }

                return 'b';
            }
        }

        /// <summary>
        /// Endpoint służący do aktualizowania danych magazynowych ze zestawu
        /// </summary>
        public char AktualizujDaneMagazynoweZestawu(
            decimal cenaZakupuFIFO, 
            decimal cenaZakupuOstatnia, 
            decimal cenaZakupuSrednia, 
            decimal stanCalkowity, 
            decimal stanRezerwacji, 
            decimal stanWZ, 
            decimal stanMax, 
            decimal stanMin, 
            string lokalizacja, 
            int nr_mag, 
            int art_id,
            int mag_id,
            int uzyt_id)
        {
            // Sets the nine stored columns of one magazyn row to the given values. Each column
            // whose value differs is recorded in history as "column =new|old".
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand comm = null;
                PgSqlTransaction transaction = conn.BeginTransaction();

                // A mag_id of 0 means the row is looked up by article and warehouse number. If
                // none exists, mag_id stays 0, the select below reads nothing, and the update
                // still runs and returns 'o' with no history written.
                if (mag_id == 0)
                {
                    comm = new PgSqlCommand("select mag_id from magazyn where art_id = :aid and nr_magazynu = :nrm", conn);
                    comm.Parameters.AddWithValue("aid", art_id);
                    comm.Parameters.AddWithValue("nrm", nr_mag);
                    object scalarny = comm.ExecuteScalar();
                    if(scalarny != null)
                    {
                        int.TryParse(scalarny.ToString(), out mag_id);
                    }
                }

                string query = "";

                comm = new PgSqlCommand(@"select cena_zakupu_fifo, cena_zakupu_ostatnia, cena_zakupu_srednia, stan_calkowity, stan_rezerwacji, 
										stan_wz, stan_maksymalny, stan_minimalny, lokalizacja
										from magazyn where mag_id = :mag_id", conn);
                comm.Parameters.AddWithValue("mag_id", mag_id);

                try
                {
                    List<string> zmienione_elementy = new List<string>();
                    PgSqlDataReader rdr = comm.ExecuteReader();
                    // Old values are read before the update so each can be compared with the new
                    // one. Numbers are compared as decimals, so 5.0 and 5 count as equal, while
                    // lokalizacja is compared as a string.
                    if (rdr.Read())
                    {
                        if (decimal.Parse(GetValue(rdr, "cena_zakupu_fifo")) != cenaZakupuFIFO)
                            zmienione_elementy.Add("cena_zakupu_fifo =" + cenaZakupuFIFO + "|" + GetValue(rdr, "cena_zakupu_fifo"));

                        if (decimal.Parse(GetValue(rdr, "cena_zakupu_ostatnia")) != cenaZakupuOstatnia)
                            zmienione_elementy.Add("cena_zakupu_ostatnia =" + cenaZakupuOstatnia + "|" + GetValue(rdr, "cena_zakupu_ostatnia"));

                        if (decimal.Parse(GetValue(rdr, "cena_zakupu_srednia")) != cenaZakupuSrednia)
                            zmienione_elementy.Add("cena_zakupu_srednia =" + cenaZakupuSrednia + "|" + GetValue(rdr, "cena_zakupu_srednia"));

                        if (decimal.Parse(GetValue(rdr, "stan_calkowity")) != stanCalkowity)
                            zmienione_elementy.Add("stan_calkowity =" + stanCalkowity + "|" + GetValue(rdr, "stan_calkowity"));

                        if (decimal.Parse(GetValue(rdr, "stan_rezerwacji")) != stanRezerwacji)
                            zmienione_elementy.Add("stan_rezerwacji =" + stanRezerwacji + "|" + GetValue(rdr, "stan_rezerwacji"));

                        if (decimal.Parse(GetValue(rdr, "stan_wz")) != stanWZ)
                            zmienione_elementy.Add("stan_wz =" + stanWZ + "|" + GetValue(rdr, "stan_wz"));

                        if (decimal.Parse(GetValue(rdr, "stan_maksymalny")) != stanMax)
                            zmienione_elementy.Add("stan_maksymalny =" + stanMax + "|" + GetValue(rdr, "stan_maksymalny"));

                        if (decimal.Parse(GetValue(rdr, "stan_minimalny")) != stanMin)
                            zmienione_elementy.Add("stan_minimalny =" + stanMin + "|" + GetValue(rdr, "stan_minimalny"));

                        if (GetValue(rdr, "lokalizacja") != lokalizacja)
                            zmienione_elementy.Add("lokalizacja =" + lokalizacja + "|" + GetValue(rdr, "lokalizacja"));
                    }
                    // The reader is closed before the update command runs on the same connection.
                    rdr.Close();

                    query = @"update magazyn set cena_zakupu_fifo = :cenaFifo, 
											cena_zakupu_ostatnia = :canaOst,  
											cena_zakupu_srednia = :cenaSred, 
											stan_calkowity = :stanCalk,  
											stan_rezerwacji = :stanRez, 
											stan_wz = :stanWz, 
											stan_maksymalny = :stanMaks, 
											stan_minimalny = :stanMin, 
											lokalizacja = :lokaliz
										where mag_id=:mag_id";
                    comm = new PgSqlCommand(query, conn);
                    comm.Parameters.AddWithValue("cenaFifo", cenaZakupuFIFO);
                    comm.Parameters.AddWithValue("canaOst", cenaZakupuOstatnia);
                    comm.Parameters.AddWithValue("cenaSred", cenaZakupuSrednia);
                    comm.Parameters.AddWithValue("stanCalk", stanCalkowity);
                    comm.Parameters.AddWithValue("stanRez", stanRezerwacji);
                    comm.Parameters.AddWithValue("stanWz", stanWZ);
                    comm.Parameters.AddWithValue("stanMaks", stanMax);
                    comm.Parameters.AddWithValue("stanMin", stanMin);
                    comm.Parameters.AddWithValue("lokaliz", lokalizacja);
                    comm.Parameters.AddWithValue("mag_id", mag_id);

                    comm.ExecuteNonQuery();
                    transaction.Commit();

                    // History is written after Commit, outside the transaction, and only when at
                    // least one column changed.
                    if (zmienione_elementy.Count > 0)
                    {
                        SVHistoria h = new SVHistoria();
                        h.ZapiszWHistorii(uzyt_id, "MAGAZYN", mag_id, zmienione_elementy);
                    }
                    return 'o';
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    SVLog l = new SVLog();
                    // The logged context includes the update text, which is still empty if the
                    // failure happens while reading the old values.
                    l.ZapiszBlad("AktualizujDaneMagazynowe", "id_magazynu=" + mag_id.ToString() + " query=" + query, ex);
                }
                return 'b';
            }
        }

        /// <summary>
        /// Endpoint służący do aktualizowania danych magazynowych
        /// </summary>
        public char AktualizujDaneMagazynowe(List<string> lista_update, int mag_id, int uzyt_id)
        {
            // lista_update entries come in two shapes. Three parts, "column|newTicks|oldTicks",
            // mark a date column bound as a parameter named after the column. Any other shape has
            // its first part taken verbatim as a SET fragment such as "column=value".
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand comm = null;
                string query = "update magazyn set ";

                foreach (string kolumna in lista_update)
                {
                    SprawdzSQLInjection(kolumna);

                    string[] wartosc = kolumna.Split('|');
                    if (wartosc.Length == 3)
                    {
                        // For a date entry the column name also serves as the parameter name, so
                        // "data_x|...|..." becomes "data_x=:data_x".
                        query += wartosc[0] + "=:" + wartosc[0] + ",";
                    }
                    else
                    {
                        query += wartosc[0] + ",";
                    }
                }
                // Trims the final comma. With an empty list the trim cuts the space after "set",
                // the statement becomes "update magazyn set where ...", the database rejects it,
                // and the method returns 'b'.
                query = query.Substring(0, query.Length - 1);

                query += " where mag_id = '" + mag_id.ToString() + "'";

                comm = new PgSqlCommand(query, conn);
                PgSqlTransaction transaction = conn.BeginTransaction();

                List<string> zmienione_elementy = new List<string>();

                try
                {
                    foreach (string kolumna in lista_update)
                    {
                        string[] wartosc = kolumna.Split('|');
                        if (wartosc.Length == 3)
                        {
                            // Ticks are turned back into a DateTime. Ticks 0 give
                            // DateTime.MinValue, which is bound as null, so the column is cleared.
                            DateTime d = new DateTime(long.Parse(wartosc[1]));
                            if (d == DateTime.MinValue)
                                comm.Parameters.AddWithValue(wartosc[0], null);
                            else
                                comm.Parameters.AddWithValue(wartosc[0], d);

                            // The history entry keeps both the new and old dates as short date
                            // strings in "column|new|old" form. Entries of any other shape go to
                            // history as the whole original string.
                            zmienione_elementy.Add(wartosc[0] + "|" + new DateTime(long.Parse(wartosc[1])).ToShortDateString() + "|" + new DateTime(long.Parse(wartosc[2])).ToShortDateString());
                        }
                        else
                        {
                            zmienione_elementy.Add(kolumna);
                        }
                    }

                    comm.ExecuteNonQuery();

                    SVHistoria sv = new SVHistoria();

                    // History is written on the same connection before Commit. A false result is
                    // turned into an exception, so the update is rolled back along with it.
                    bool zapisano_historie = sv.ZapiszWHistorii(uzyt_id, "MAGAZYN", mag_id, zmienione_elementy, (PgSqlConnection)conn);

                    if (!zapisano_historie) throw new Exception("Błąd zapisu historii");

                    transaction.Commit();
                    return 'o';
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    SVLog s = new SVLog();
                    s.ZapiszBlad("AktualizujDaneMagazyowe", "magazyn_id = " + mag_id.ToString(), ex);
                }

                return 'b';
            }
        }

        /// <summary>
        /// For each index i, sets the mag_lokalizacja total for article artIds[i] in warehouse
        /// magIds[i] at location lokalizacjeIds[i] to nowyStanCalkowity. Before the update it saves
        /// a history entry holding the current count and the new one.
        /// </summary>
        public void ZmienStanCalkowityArtykulowDlaLokalizacji(int uzytId, int[] lokalizacjeIds, int[] magIds, int[] artIds, int nowyStanCalkowity, LocationHistoryStatus locationHistoryStatus)
        {
            HistoriaLokalizacji historiaLokalizacji = new HistoriaLokalizacji();

            // These start at -1 and hold the ids of the last item reached, which the general error
            // log reports.
            int artId = -1, magId = -1, lokalizacjaId = -1;
            try
            {
                // Only artIds and magIds are checked for equal length. lokalizacjeIds is read at
                // the same index, so it needs at least as many items.
                if (artIds.Length != magIds.Length)
                {
                    throw new FormatException("Ilosc magazynow nie jest rowna ilosci artykulow.");
                }
                using (PgSqlConnection connection = GetConnectionPostG())
                {
                    for (int i = 0; i < artIds.Length; i++)
                    {
                        // Each item gets its own transaction. When one item fails the loop stops,
                        // items already committed stay changed, and the error goes to the log
                        // instead of the caller.
                        using (PgSqlTransaction transaction = connection.BeginTransaction())
                        {
                            artId = artIds[i];
                            magId = magIds[i];
                            lokalizacjaId = lokalizacjeIds[i];

                            // The current count is read before the history is saved, so the entry
                            // holds the value being replaced.
                            decimal currentCount = historiaLokalizacji.GetActualItemCountBasedOnWarehouseAndLocation(connection, artId, magId, lokalizacjaId);

                            historiaLokalizacji.SaveHistoryOfArticlesLocalizationAndCount(connection, artId, magId, uzytId, lokalizacjaId, -1, currentCount, nowyStanCalkowity, DateTime.Now, locationHistoryStatus);

                            using (PgSqlCommand command = new PgSqlCommand(@"UPDATE mag_lokalizacja 
                        SET stan_calkowity = :stanCalkowity 
                        WHERE lokalizacja_id = :lokalizacjaId and 
                        mag_id = :magId and art_id = :artId;", connection))
                            {
                                command.Parameters.Add("lokalizacjaId", lokalizacjaId);
                                command.Parameters.Add("artId", artId);
                                command.Parameters.Add("magId", magId);
                                command.Parameters.Add("stanCalkowity", nowyStanCalkowity);
                                command.ExecuteNonQuery();
                            }

                            transaction.Commit();
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                // A length mismatch is logged without ids, since no item has been processed yet.
                SVLog sVLog = new SVLog();
                sVLog.ZapiszBlad("ZmienStanCalkowityArtykuluDlaLokalizacji", "", ex);
            }
            catch (Exception ex)
            {
                SVLog sVLog = new SVLog();
                sVLog.ZapiszBlad("ZmienStanCalkowityArtykuluDlaLokalizacji", "art_id = " + artId + ", lokalizacja_id = " + lokalizacjaId + ", mag_id = " + magId, ex);
            }
        }

        /// <summary>
        /// Deletes every magazyn row of one warehouse number. With a null conn it opens and closes
        /// its own connection; a passed connection is left open for the caller.
        /// </summary>
        private void UsunDaneMagazynowe(int nrMag, PgSqlConnection conn)
        {
            bool wlasnePolaczenie = conn == null;
            if (wlasnePolaczenie) conn = GetConnectionPostG();

            PgSqlCommand command = new PgSqlCommand("delete from MAGAZYN where nr_magazynu = :nrMag", conn);
            command.Parameters.AddWithValue("nrMag", nrMag);
            command.ExecuteNonQuery();

            if (wlasnePolaczenie) conn.Close();
        }

        /// <summary>
        /// Creates a magazyn row in warehouse NowyMagazyn for every article that has one in
        /// MagZrodlo, using one insert ... select. Purchase prices are copied when
        /// synchronizacjaCen is true and set to 0 otherwise; all other columns take their database
        /// defaults.
        /// </summary>
        private void ZapiszDaneMagazynowe(int NowyMagazyn, int MagZrodlo, bool synchronizacjaCen, PgSqlConnection conn_source)
        {
            PgSqlConnection conn = conn_source;
            if (conn == null) conn = GetConnectionPostG();

            string wartosciCeny = "0,0,0";
            // The price source is chosen by splicing either three zero literals or the three
            // source column names into the select list, in the same order as the insert columns.
            if (synchronizacjaCen) wartosciCeny = "cena_zakupu_ostatnia, cena_zakupu_fifo, cena_zakupu_srednia";

            var zapytanie = new PgSqlCommand(@"insert into magazyn (
												art_id,
												nr_magazynu,         
												cena_zakupu_ostatnia, 
												cena_zakupu_fifo,
												cena_zakupu_srednia) 
										select
											  art_id,
											  :nowyMag,
										" + wartosciCeny + @"
										from magazyn where nr_magazynu = :magZrodlo", conn);
            zapytanie.CommandTimeout = 900000;
            zapytanie.Parameters.AddWithValue("nowyMag", NowyMagazyn);
            zapytanie.Parameters.AddWithValue("magZrodlo", MagZrodlo);
            zapytanie.ExecuteNonQuery();

            // Closes only a connection this method opened itself.
            if (conn_source == null) conn.Close();
        }

        /// <summary>
        /// Returns active warehouses ordered by priorytet. A branchId of 0 returns them from every
        /// branch; any other value returns only those of that branch.
        /// </summary>
        public DataTable GetActiveDepots(int branchId)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                var dsMagazyny = new DataSet();
                var queryString = @"select * from s_magazyn where ((:branchId != 0 AND filia_id = :branchId) OR :branchId = 0) and aktywny = 'T' order by priorytet";
                var select = new PgSqlCommand(queryString, conn);
                select.Parameters.AddWithValue("branchId", branchId);
                var adapterMagazyny = new PgSqlDataAdapter(select);
                adapterMagazyny.Fill(dsMagazyny);

                return dsMagazyny.Tables[0];
            }
        }

        /// <summary>
        /// Lists active warehouses of the branches linked to the user in uzyt_filia. For uzyt_id 2
        /// the branch join is dropped and all active warehouses are returned.
        /// </summary>
        public DataTable ZwrocMagazynyDlaUzytkownika(int uzyt_id)
        {
            var ds = new DataSet();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string queryString = @"select m.* from s_magazyn m, s_filia f, uzyt_filia uf where m.aktywny = 'T'
								and m.filia_id=f.filia_id and f.filia_id=uf.filia_id and uf.uzyt_id=:uid";
                if (uzyt_id == 2) queryString = @"select m.* from s_magazyn m where m.aktywny = 'T'";
                var select = new PgSqlCommand(queryString, conn);
                var adapter = new PgSqlDataAdapter(select);
                // The uid parameter is added only for the query that uses it.
                if (uzyt_id != 2)
                    select.Parameters.AddWithValue("uid", uzyt_id);
                adapter.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Opens a connection for the internal overload and disposes it afterwards.
        /// </summary>
        public int ZwrocGlownyMagazynFilii(int filia_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return ZwrocGlownyMagazynFilii(filia_id, conn);
            }
        }

        internal int ZwrocGlownyMagazynFilii(int filia_id, PgSqlConnection conn)
        {
            // ExecuteScalar returns the value from the first row, so with several main warehouses
            // one of them is returned. No row gives null, and the method throws.
            int? mag_id = conn.ExecuteScalar<int?>(@"select nr_magazynu from s_magazyn where filia_id = :fid and glowny_dla_filii = 'T'", new { fid = filia_id });
            if (!mag_id.HasValue)
            {
                throw new Exception("Brak przypisanego magazynu głównego dla wybranej filii.");
            }
            return mag_id.Value;
        }

        /// <summary>
        /// Version of function <see cref="ZwrocGlownyMagazynFilii(int, PgSqlConnection)"/> that only returns active storehouses from branch with do_sprzedazy_online flag active
        /// </summary>
        internal int ZwrocGlownyMagazynFiliiOnLine(int filia_id, PgSqlConnection conn)
        {
            // Unlike ZwrocGlownyMagazynFilii, no matching warehouse gives 0 instead of an
            // exception.
            var select = new PgSqlCommand(@"select nr_magazynu from s_magazyn where filia_id = :fid and glowny_dla_filii = 'T' and do_sprzedazy_online='T'", conn);
            select.Parameters.AddWithValue("fid", filia_id);
            int nr_magazynu = 0;
            object obj = select.ExecuteScalar();
            if (obj.IsNotEmpty())
                nr_magazynu = obj.ToInt();

            return nr_magazynu;
        }

        /// <summary>
        /// Maps each main, active, online warehouse number to the name of its branch.
        /// </summary>
        internal Dictionary<int, string> OnlineGetBranchesWithStorehouses()
        {
            var sql = @"SELECT 
								F.nazwa, 
								M.nr_magazynu 
							FROM 
								s_filia F, 
								s_magazyn M 
							WHERE
								M.filia_id = F.filia_id
								AND M.aktywny = 'T' 
								AND M.do_sprzedazy_online = 'T' 
								AND M.glowny_dla_filii = 'T'";
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // ToDictionary throws on a duplicate key, so each warehouse number must come back
                // only once.
                return conn.Query(sql).ToDictionary(key => (int)key.nr_magazynu, value => (string)value.nazwa);
            }
        }

        /// <summary>
        /// Builds "filia_id|nazwa|skrot_katalog|nr_magazynu" strings for main, active, online
        /// warehouses, using the caller's connection without closing it. On any error it logs and
        /// returns null, so callers must tell null apart from an empty list.
        /// </summary>
        internal List<string> ZwrocSlownikFilieMagazynyPH(PgSqlConnection conn)
        {
            var query = @"select F.filia_id, F.nazwa, F.skrot_katalog, M.nr_magazynu 
                from S_FILIA F, S_MAGAZYN M WHERE M.FILIA_ID = F.FILIA_ID
                and M.AKTYWNY = 'T' AND M.DO_SPRZEDAZY_ONLINE = 'T' AND M.GLOWNY_DLA_FILII = 'T'";
            List<string> lista = new List<string>();

            try
            {
                var select = new PgSqlCommand();
                select.Connection = conn;
                select.CommandText = query;

                PgSqlDataReader rdr = select.ExecuteReader();

                while (rdr.Read())
                {
                    lista.Add(rdr.GetValue(rdr.GetOrdinal("filia_id")).ToString() + "|" + //filia_id
                              rdr.GetString(rdr.GetOrdinal("nazwa")) + "|" + //nazwa filii
                              rdr.GetString(rdr.GetOrdinal("skrot_katalog")) + "|" + //skrot_katalog
                              rdr.GetValue(rdr.GetOrdinal("nr_magazynu")).ToString()); //nr_magazynu
                }
                rdr.Close();
            }
            catch (Exception e)
            {
                SVLog l = new SVLog();
                l.ZapiszBlad("ZwrocSlownikFilieMagazynPH", "", e);
                return null;
            }
            return lista;
        }

        /// <summary>
        /// Fits text to exactly ile characters by cutting longer text and padding shorter text with
        /// spaces on the right. ("AB", 4) gives "AB  " and ("ABCDE", 3) gives "ABC".
        /// </summary>
        private string UzupelnijSpacje(string tekst, int ile)
        {
            if (tekst.Length >= ile) return tekst.Substring(0, ile);

            return tekst.PadRight(ile, ' ');
        }

        /// <summary>
        /// Metoda zwraca słownik magazynierów
        /// </summary>
        public string[] ZwrocSlownikUzytkownikKod()
        {
            // Returns each row of uzyt_mag as a "kod|nazwisko_imie" string, in the order the query
            // returns them.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                List<string> lista = new List<string>();
                var select = new PgSqlCommand("select um.kod, um.nazwisko_imie from uzyt_mag um", conn);

                PgSqlDataReader rdr = select.ExecuteReader();

                while (rdr.Read())
                {
                    lista.Add(rdr.GetValue(rdr.GetOrdinal("kod")).ToString() + "|" + //kod
                              rdr.GetValue(rdr.GetOrdinal("nazwisko_imie"))?.ToString()); //nazwisko_imie
                }
                rdr.Close();

                return lista.ToArray();
            }
        }

        /// <summary>
        /// Zwraca listę list przewoźnych dla zakresu dat
        /// </summary>
        public DataTable PobierzListyPrzewozoweDoCMR(DateTime dataOd, DateTime dataDo)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {

                // Selects only lists that have a data_zamkniecia, filtered by the date part of
                // data_utworzenia. dataOd is passed as its date part and dataDo as given. Errors
                // are logged and give null rather than an empty table.
                try
                {
                    var select = new PgSqlCommand(@"select l.doklp_id,l.numer,l.data_zamkniecia,l.trasa,l.numer_CMR from zbiorcze_lista_przewozowa l
                                    where l.data_zamkniecia is not null " +
                        " and  date(l.data_utworzenia) >= :dataOd " +
                        " and date(l.data_utworzenia) <= :dataDo", conn);
                    select.Parameters.AddWithValue("dataOd", dataOd.Date);
                    select.Parameters.AddWithValue("dataDo", dataDo);

                    var adapter = new PgSqlDataAdapter(select);
                    var ds = new DataSet();
                    adapter.Fill(ds);
                    return ds.Tables[0];
                }
                catch (Exception ex)
                {
                    SVLog l = new SVLog();
                    l.ZapiszBlad("PobierzListyPrzewozowe", "", ex);
                    return null;
                }
            }
        }


        /// <summary>
        /// Zwraca listę dokumentów WZ do wydania na filii
        /// </summary>
        public DataSet ZwrocDokumentyDoWydania(int filia_id)
        {
            // Returns every release entry in magazyn_wydanie whose document belongs to the branch.
            // The left join keeps documents without a counterparty, with skrot null. Rows are
            // ordered by priorytet, then newest wydanie_id first, and come back in the first table
            // of the returned DataSet.
            using (var conn = GetConnectionPostG())
            {
                var ds = new DataSet();
                var select = new PgSqlCommand(@"select mw.wydanie_id,dm.dokmag_id,dm.numer numer_wz, dm.data_wystawienia ,k.skrot,mw.priorytet,dm.trasa_odbior as trasa_kod, dm.rodzaj, mw.status 
								from dokument_mag dm left outer join kontrahent k on 	dm.kontr_id = k.kontr_id,
											magazyn_wydanie mw where 
								mw.dokmag_id= dm.dokmag_id
								and dm.filia_id = :fid 
								order by priorytet, mw.wydanie_id desc", conn);
                select.Parameters.AddWithValue("fid", filia_id);
                var adapter = new PgSqlDataAdapter(select);
                adapter.Fill(ds);
                return ds;
            }
        }
    }
}
