/*
 * Records change history for rows of other tables and reads it back. The public writers hand the
 * changes to a CLWatekHistoria object on a new thread and return true at once.
 * ZapiszWHistoriiWatek holds the writing logic: it resolves the table name through h_tabele to a
 * table number and a detail table, inserts a historia header with a sequence id, then one detail
 * row per parsed change. Readers load headers or detail rows for a table number and key, replacing
 * contractor ids with short names, and ZmienID_WHistorii re-points history to a new key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.OleDb;

using Devart.Data.PostgreSql;
using Devart.Common;
using System.Data;
using System.Threading;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Zarzadza zapisami do historii zmian danych w bazie danych 
    /// np. tabeli klient, operacja
    /// </summary>
    public class SVHistoria : SVDBManager
    {
        /// <summary>
        /// Zapiusje zmiany do historii w PostgreSQL
        /// </summary>
        /// <param name="uzyt_id">Id uzytkownika, ktory dokonal zmiany</param>
        /// <param name="tabela">Nazwa tabeli 'h_' gdzie wystapily zmiany</param>
        /// <param name="klucz">Klucz (pk) w rekordzie tabeli 'h_'</param>
        /// <param name="zmiany">Kolekcja stringów zawierajacych informacje o zmianach
        /// np. "nazwa_pola = 'kontr_id' | stara = 13 | nowa = 24"</param>
        /// <returns></returns>
        public bool ZapiszWHistorii(int uzyt_id, string tabela, int klucz, List<string> zmiany)
        {
            // Passing null as the connection selects the internal overload, which starts the
            // background write; true only means the thread was started, not that anything was
            // saved.
            return ZapiszWHistorii(uzyt_id, tabela, klucz, zmiany, null);
        }//wewnetrzna, z parametrem conn

        /// <summary>
        /// Writes history for many rows of one table, keyed by row key with each key's change list;
        /// the work runs in CLWatekHistoria.ZapiszGrupe on a new thread.
        /// </summary>
        internal bool ZapiszWHistoriiGrupe(int uzyt_id, string tabela, Dictionary<int,List<string>> slow_hist)
        {
            CLWatekHistoria c = new CLWatekHistoria();
            c.uzyt_id = uzyt_id;
            c.tabela = tabela;
            // Each list is copied into a new dictionary so the caller may reuse or clear slow_hist
            // after this returns without affecting the thread reading the copy.
            Dictionary<int, List<string>> temp = new Dictionary<int, List<string>>();
            foreach (int i in slow_hist.Keys)
            {
                string[]el= slow_hist[i].ToArray();
                List<string> ele = new List<string>();
                ele.AddRange(el);
                temp[i] = ele;
            }
            
            c.slow_hist = temp;

            ThreadStart threadDelegate = new ThreadStart(c.ZapiszGrupe);
            Thread newThread = new Thread(threadDelegate);
            newThread.Start(); //W nowym watku zapisuje historie nie czekajac na zakonczenie

            return true;
        }

        /// <summary>
        /// Hands a snapshot of zmiany, taken with ToArray, to a CLWatekHistoria worker so later
        /// edits to the caller's list are not seen by the thread.
        /// </summary>
        internal bool ZapiszWHistorii(int uzyt_id, string tabela, int klucz, List<string> zmiany, PgSqlConnection conn)
        {
            CLWatekHistoria c = new CLWatekHistoria();
            c.uzyt_id = uzyt_id;
            c.tabela = tabela;
            c.klucz = klucz;
            var zm = zmiany.ToArray();
            c.zmiany.AddRange(zm);

            // The thread is started and never joined, so the outcome and any exception of c.Zapisz
            // do not reach this caller.
            ThreadStart threadDelegate = new ThreadStart(c.Zapisz);
            Thread newThread = new Thread(threadDelegate);
            newThread.Start(); //W nowym watku zapisuje historie nie czekajac na zakonczenie

            return true;
        }

        /// <summary>
        /// Calls ZapiszWHistorii once per key of slow_hist with the same open connection; the using
        /// block closes it after the last key.
        /// </summary>
        internal void ZapiszGrupeWatek(int uzyt_id, string tabela, Dictionary<int, List<string>> slow_hist)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                foreach (int klucz in slow_hist.Keys)
                {
                    List<string> zmiany = slow_hist[klucz];
                    ZapiszWHistorii(uzyt_id, tabela, klucz, zmiany, conn);
                }
            }
        }

        /// <summary>
        /// Writes one history entry with its detail rows. With conn_source null it opens its own
        /// connection and transaction, commits on success and rolls back on a write error; with a
        /// caller's connection it does neither and leaves commit and close to the caller. Returns
        /// false on an unknown table name or a logged write error.
        /// </summary>
        internal bool ZapiszWHistoriiWatek(int uzyt_id, string tabela, int klucz, List<string> zmiany, PgSqlConnection conn_source)
        {
            // An empty change list writes nothing, not even a header row, and counts as success.
            if (zmiany.Count == 0)
            {
                return true;
            }
            if (zmiany.Count > 1)
            {
                // Exact duplicate strings collapse by using each string as its own dictionary key;
                // the caller's list is then rewritten in place with the distinct entries.
                Dictionary<string, string> zm = new Dictionary<string, string>();
                for (int i = 0; i < zmiany.Count; i++)
                {
                    zm[zmiany[i]] = zmiany[i];
                }
                zmiany.Clear();
                foreach (string z in zm.Values)
                {
                    zmiany.Add(z);
                }
            }


            PgSqlConnection conn;
            PgSqlTransaction tran = null;
            if (conn_source == null)
            {
                conn = GetConnectionPostG();
                tran = conn.BeginTransaction();
            }
            else
            {
                conn = conn_source;
            }
            try
            {
                // h_tabele maps a source table name to its number in historia and to the name of
                // the detail table holding per-field old and new values.
                PgSqlCommand cmd =
                    new PgSqlCommand("select nr_tabeli, h_nazwa from h_tabele where nazwa=:nazwa", conn);
                cmd.Parameters.AddWithValue("nazwa", tabela);
                PgSqlDataReader rdr = cmd.ExecuteReader();
                // For an unknown table name the error is logged and false returned; the finally
                // still closes an owned connection.
                if (!rdr.HasRows)
                {
                    rdr.Close();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZapiszWHistorii", "Niepoprawna nazwa tabeli: " + tabela, new Exception());
                    return false;
                }
                rdr.Read();
                // Only the first matching row is used, and nr_tabeli is parsed from its text form.
                int nr_tabeli = int.Parse(rdr.GetValue(rdr.GetOrdinal("nr_tabeli")).ToString());

                string h_tabela = rdr.GetValue(rdr.GetOrdinal("h_nazwa")).ToString();
                rdr.Close();
                // uzyt_id, nr_tabeli and klucz are ints concatenated into the SQL text, only
                // hist_id is a parameter; the timestamp comes from the database server.
                cmd = new PgSqlCommand(@"insert into historia (hist_id, uzyt_id, czas_zmiany, nr_tabeli, klucz)
										values(:hist_id, " + uzyt_id + @", current_timestamp, " + nr_tabeli + "," + klucz + ")", conn);
                cmd.Parameters.Add("hist_id", PgSqlType.Int);
                // The detail table name read from h_tabele is spliced into the statement, so every
                // change of this entry goes to that table under one hist_id.
                PgSqlCommand cmd_things = new PgSqlCommand("insert into " + h_tabela + @" (hist_id, nazwa_pola, stara, nowa) 
													 values (:hist_id, :nazwa_pola, :stara, :nowa)", conn);
                cmd_things.Parameters.Add(@"hist_id", PgSqlType.Int);
                cmd_things.Parameters.Add(@"nazwa_pola", PgSqlType.VarChar);
                cmd_things.Parameters.Add(@"stara", PgSqlType.VarChar);
                cmd_things.Parameters.Add(@"nowa", PgSqlType.VarChar);

                // The id is drawn before the header insert so the header and all detail rows share
                // it.
                int hist_id = DajNowyHistId(conn);

                try
                {
                    cmd.Parameters[@"hist_id"].Value = hist_id;
                    cmd.ExecuteNonQuery();
                    string str_stara = "";
                    string str_nowa = "";
                    string nazwa_pola = "";
                    foreach (string z in zmiany)
                    {
                        bool czy_jest = false;

                        // Entries that split into other than two or three parts are skipped
                        // without error.
                        string[] zmt = z.Split('|');
                        // Three parts: the first is the field name, the second is stored as "stara"
                        // and the third as "nowa". Quotes are stripped from all values.
                        if (zmt.Length == 3) //nazwa_pola = 'kontr_id' | stara = 13 | nowa = 24
                        {
                            // For example kontr_id|13|24 stores field kontr_id, old 13, new 24;
                            // the field name is neither trimmed nor stripped of quotes.
                            nazwa_pola = zmt[0];
                            str_stara = zmt[1].Replace(@"'", "");
                            str_nowa = zmt[2];
                            czy_jest = true;
                        }
                        if (zmt.Length == 2) //kontr_id|stara = 13|nowa = 24
                        {
                            // The first part holds name=new value and the second the old value,
                            // e.g. kontr_id=24|13 stores field kontr_id, old 13, new 24; a first
                            // part without '=' throws, which rolls back an owned transaction and
                            // returns false.
                            string[] zs = zmt[0].Split('=');
                            nazwa_pola = zs[0];
                            str_nowa = zs[1].Replace(@"'", "");
                            str_stara = zmt[1];
                            czy_jest = true;
                        }
                        if (czy_jest)
                        {
                            // Values are stripped of single quotes and trimmed once more before
                            // binding, so both parsing branches store them in the same form.
                            cmd_things.Parameters[@"hist_id"].Value = hist_id;
                            cmd_things.Parameters[@"nazwa_pola"].Value = nazwa_pola;
                            cmd_things.Parameters[@"stara"].Value = str_stara.Replace(@"'", "").Trim();
                            cmd_things.Parameters[@"nowa"].Value = str_nowa.Replace(@"'", "").Trim();
                            cmd_things.ExecuteNonQuery();
                        }
                    }
                    // A borrowed connection is not committed here.
                    if (conn_source == null)
                        tran.Commit();
                    return true;
                }
                catch (Exception eblz)
                {
                    // Only errors from this inner block land here; the h_tabele lookup and the
                    // sequence call sit outside it and propagate to the caller after the finally
                    // runs.
                    if (conn_source == null)
                        tran.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZapiszWHistorii", "tabela: " + tabela + " klucz_id=" + klucz.ToString(), eblz);
                    return false;
                }
            }
            finally
            {
                if (conn_source == null) //zeby miala mozliwosc komitowania, txt musi byc na tym samym conn co jej tran
                    conn.Close();
            }
        }//Wewnetrzna z conn

        /// <summary>
        /// Moves every historia header of one table from key klucz to nowy_klucz; detail rows stay
        /// attached since they link by hist_id. Runs on the caller's connection and throws when the
        /// table name is not in h_tabele.
        /// </summary>
        internal void ZmienID_WHistorii(string tabela, int klucz, int nowy_klucz, PgSqlConnection conn)
        {
            PgSqlCommand cmdTab = new PgSqlCommand("select nr_tabeli, h_nazwa from h_tabele where nazwa=:nazwa", conn);
            cmdTab.Parameters.AddWithValue("nazwa", tabela);
            PgSqlDataReader rdr = cmdTab.ExecuteReader();
            if (!rdr.HasRows)
            {
                rdr.Close();
                SVLog log = new SVLog();
                log.ZapiszBlad("UsunZHistorii", "Niepoprawna nazwa tabeli: " + tabela, new Exception());
                throw new Exception("Niepoprawna nazwa tabeli w historii");
            }
            rdr.Read();
            int nr_tabeli = int.Parse(rdr.GetValue(rdr.GetOrdinal("nr_tabeli")).ToString());

            rdr.Close();

            PgSqlCommand cmd = new PgSqlCommand("update historia set klucz=:nowy where klucz=:stary and nr_tabeli=:nrtab", conn);
            cmd.Parameters.AddWithValue(@"nowy", nowy_klucz);
            cmd.Parameters.AddWithValue(@"stary", klucz);
            cmd.Parameters.AddWithValue(@"nrtab", nr_tabeli);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one row per history entry of the table number and key with time, hist_id and
        /// user name; the outer join keeps entries whose uzyt_id has no user, with a null name.
        /// Errors are logged and give null.
        /// </summary>
        public DataTable ZaladujHistorie(int nr_tabeli, int klucz)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd =
                    new PgSqlCommand(@"select czas_zmiany, hist_id, nazwisko_imie 
												from historia h left outer join uzytkownik u on h.uzyt_id=u.uzyt_id
												where h.nr_tabeli=:nr and klucz=:kl", conn);
                cmd.Parameters.Add("nr", PgSqlType.Int).Value = nr_tabeli;
                cmd.Parameters.Add("kl", PgSqlType.Int).Value = klucz;
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                try
                {
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    return ds.Tables[0];
                }
                catch (Exception ebl)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZaladujHistorie", "nr_tabeli=" + nr_tabeli.ToString(), ebl);
                    return null;
                }
            }
        }

        /// <summary>
        /// One string per h_tabele row, built by ZbudujStringDoListy from the table number, name
        /// and detail table name.
        /// </summary>
        public List<string> ZaladujSlownikHistoriaTabele()
        {
            List<string> lista = new List<string>();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd =
                new PgSqlCommand(@"select nr_tabeli, nazwa, h_nazwa from h_tabele", conn);
                PgSqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    lista.Add(ZbudujStringDoListy(new[] { rdr.GetValue(0).ToString(), rdr.GetString(1), rdr.GetString(2) }));
                }
                rdr.Close();
                return lista;
            }
        }

        public DataTable ZaladujHistoriaSzczegoly(int nr_tabeli, int klucz, string h_tabela)
        {
            // h_tabela is spliced into the SQL as a table name, so only identifier-like text such
            // as h_klient or mbiz.h_klient passes; null or anything else returns null before a
            // connection is opened.
            if (h_tabela == null || !Regex.IsMatch(h_tabela, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                return null;
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // skrot_old and skrot_new are empty placeholder columns; the join gives one row
                // per changed field of every history entry for this table and key.
                PgSqlCommand cmd = new PgSqlCommand(@"select h.hist_id, nazwa_pola, stara, nowa, '' as skrot_old, '' as skrot_new, czas_zmiany	
											from historia h, " + h_tabela + @" ht 
											where h.nr_tabeli=:nrtab and h.hist_id=ht.hist_id and klucz=:kl", conn);
                cmd.Parameters.Add("nrtab", PgSqlType.Int).Value = nr_tabeli;
                cmd.Parameters.Add("kl", PgSqlType.Int).Value = klucz;
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);

                try
                {
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // For contractor changes the stored ids in stara and nowa are replaced by
                        // the contractor's skrot; the field name is compared case-insensitively.
                        if (dr["nazwa_pola"].ToString().ToLower() == "kontr_id")
                        {
                            cmd = new PgSqlCommand(@"select skrot from kontrahent where kontr_id=:kid", conn);
                            cmd.Parameters.Add("kid", PgSqlType.Int);
                            try
                            {
                                cmd.Parameters["kid"].Value = dr["stara"];
                                dr["stara"] = cmd.ExecuteScalar().ToString();
                            }
                            catch
                            {
                                // A failed old-id lookup, including no matching contractor where
                                // ExecuteScalar returns null and ToString throws, sets stara to 0.
                                dr["stara"] = 0;
                            }

                            // The new-id lookup checks for null instead, but its database errors
                            // fall to the outer catch and make the whole call return null.
                            cmd.Parameters["kid"].Value = dr["nowa"];
                            object obj = cmd.ExecuteScalar();
                            if (obj != null)
                                dr["nowa"] = obj.ToString();
                            else
                                dr["nowa"] = 0;
                        }
                    }
                    // Marks the substituted values as unchanged so the returned table carries no
                    // pending edits.
                    ds.Tables[0].AcceptChanges();

                    return ds.Tables[0];
                }
                catch (Exception ebl)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZaladujSzczegoly", "nr_tabeli=" + nr_tabeli.ToString(), ebl);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns nr_tabeli and h_nazwa as text for a table name; both elements stay null when
        /// h_tabele has no matching row.
        /// </summary>
        private string[] ZwrocNumerNazweTabeli(string tabela, PgSqlConnection conn)
        {
            string[] s_r = new string[2];
            PgSqlCommand cmd =
                new PgSqlCommand("select nr_tabeli, h_nazwa from h_tabele where nazwa=:nazwa", conn);
            cmd.Parameters.AddWithValue("nazwa", tabela);
            using (PgSqlDataReader rdr = cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    s_r[0] = rdr.GetValue(0).ToString();
                    s_r[1] = rdr.GetValue(1).ToString();
                }
            }
            return s_r;
        }

        /// <summary>
        /// Draws the next value of historia_hist_id_seq on the given connection; PostgreSQL does
        /// not give sequence values back on rollback, so ids can have gaps.
        /// </summary>
        private static int DajNowyHistId(PgSqlConnection conn)
        {
            return int.Parse(new PgSqlCommand("select nextval('historia_hist_id_seq')", conn).ExecuteScalar().ToString());
        }
    }
}
