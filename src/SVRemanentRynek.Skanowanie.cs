/*
 * Handles stocktaking (remanent) in PostgreSQL over a snapshot table, remanent_snapshot, and a
 * consignment table, remanent_komis. It loads dokument_sp headers, imports counted quantities,
 * sums shortages and surpluses, exports article lists and records or removes barcode scans. Each
 * public method opens its own connection through GetConnectionPostG and disposes it on exit. Write
 * paths open a transaction on that connection and pass conn to helpers such as
 * AktualizujArtykulRemanentRyn, so their writes run on the same connection before commit. The
 * write paths catch exceptions, log them through SVLog and report the outcome as a return value: a
 * bool, null, a short status code or a list of failure lines. The scan flow locks the snapshot
 * row, adds the scanned amount, inserts a remanent_skan row and then unlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;


namespace SelroTro.MotoDB
{
    public partial class SVRemanentRynek : SVDBManager
    {
        /// <summary>
        /// Zaladowanie nagłowków plus-minus
        /// </summary>
        /// <param name="filia_id"></param>
        /// <returns></returns>
        public string[] ZaladujPlusyMinusyRyn(string rodzaj, int filia_id)
        {
            // Each dokument_sp row that matches both rodzaj and filia_id becomes one entry built
            // by ZbudujStringDoListy, newest data_wystawienia first. If no row matches, the result
            // is an empty array.
            List<string> wynik = new List<string>();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string query = @"select doksp_id as dok_id, nr_dok_powiazanego, data_wystawienia, netto, vat, 
									stan_wydrukowania, uwagi, numer, status, edycja_id, znacznik 						
									from dokument_sp where rodzaj=:rodz and filia_id=:filia order by data_wystawienia desc";

                // For rodzaj "Y" the query first goes through SVDokument.SkorygujZapytanie. Then
                // every occurrence of the text znacznik is replaced by znacznik_mag aliased back
                // to znacznik, so the reader below finds the column under the same name for both
                // kinds.
                if (rodzaj == "Y")
                {
                    query = SVDokument.SkorygujZapytanie(rodzaj, query);
                    query = query.Replace("znacznik", "znacznik_mag as znacznik ");
                }

                PgSqlCommand command = new PgSqlCommand(query, conn);
                command.Parameters.AddWithValue("rodz", rodzaj);
                command.Parameters.AddWithValue("filia", filia_id);

                PgSqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // A NULL edycja_id is written to the output as 0.
                    int edycja_id = 0;
                    if (!reader.IsDBNull(reader.GetOrdinal("edycja_id")))
                    {
                        edycja_id = int.Parse(reader.GetValue(reader.GetOrdinal("edycja_id")).ToString());
                    }

                    // The array order is the entry layout: id, numer, linked document number,
                    // issue date as DateTime ticks, netto, vat, print state, uwagi, status,
                    // edycja_id, znacznik. The date goes through ToString and DateTime.Parse under
                    // the current culture. A NULL date gives an empty string, which makes Parse
                    // throw.
                    wynik.Add(ZbudujStringDoListy(new string[] {   reader.GetValue(reader.GetOrdinal("dok_id")).ToString(),
                                                                reader.GetValue(reader.GetOrdinal("numer")).ToString(),
                                                                reader.GetValue(reader.GetOrdinal("nr_dok_powiazanego")).ToString(),
                                                                DateTime.Parse(reader.GetValue(reader.GetOrdinal("data_wystawienia")).ToString()).Ticks.ToString(),
                                                                reader.GetValue(reader.GetOrdinal("netto")).ToString(),
                                                                reader.GetValue(reader.GetOrdinal("vat")).ToString(),
                                                                reader.GetValue(reader.GetOrdinal("stan_wydrukowania")).ToString(),
                                                                reader.GetValue(reader.GetOrdinal("uwagi")).ToString(),
                                                                reader.GetValue(reader.GetOrdinal("status")).ToString(),
                                                                edycja_id.ToString(),
                                                                reader.GetValue(reader.GetOrdinal("znacznik")).ToString()
                    }));
                }

                reader.Close();
                return wynik.ToArray();
            }
        }

        /// <summary>
        /// Import stanow z array stringa prefiks:;symbol:;ilosc;
        /// </summary>
        /// <param name="lista"></param>
        /// <returns></returns>
        public string[] ImportujStanyRyn(string[] lista, int uzyt_id, int nr_magazynu)
        {
            // Only failed lines are reported, each as "prefiks;symbol;message". An empty array
            // therefore means every line was applied.
            var wynik = new List<string>();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // One command is built once and reused for every line; only prefiks and indeks
                // change per line. It returns the ostatni='T' snapshot row for the first article
                // (limit 1) whose stored prefiks and indeks equal the uppercased input values.
                PgSqlCommand command = new PgSqlCommand(@"select art_id, stan_calkowity, stan_wz, mig_id 
															from remanent_snapshot where nr_magazynu=:nrmag and ostatni='T' and art_id=
															(select art_id from artykul where prefiks=:prefiks and indeks=:indeks limit 1)", conn);
                command.Parameters.Add("prefiks", PgSqlType.NVarChar);
                command.Parameters.Add("indeks", PgSqlType.NVarChar);
                command.Parameters.Add("nrmag", nr_magazynu);

                // These ordinals follow the order of the select list. Reordering the query columns
                // requires changing them too.
                int p_artid = 0, p_stancal = 1, p_stanwz = 2, p_migid = 3;

                foreach (string linia in lista)
                {
                    // Each line is split on '|' into prefiks, symbol, ilosc and uwagi. A line with
                    // fewer than four fields throws here, outside the per-line try. That ends the
                    // whole import, and lines already committed stay saved.
                    String[] attributes = linia.Split('|');

                    string prefiks = attributes[0];
                    string symbol = attributes[1];
                    decimal ilosc = attributes[2].ToDecimal();
                    string uwagi = attributes[3];

                    command.Parameters["prefiks"].Value = prefiks.ToUpper();
                    command.Parameters["indeks"].Value = symbol.ToUpper();

                    // Each line has its own transaction. A failure rolls back only that line;
                    // earlier lines remain committed.
                    PgSqlTransaction trans = conn.BeginTransaction();
                    PgSqlDataReader reader = null;
                    try
                    {
                        reader = command.ExecuteReader();
                        if (reader.Read())
                        {
                            // art_id and mig_id are read with GetDecimal and truncated to int by
                            // the cast.
                            int art_id = (int)reader.GetDecimal(p_artid);
                            decimal stanCal = reader.GetDecimal(p_stancal);
                            decimal stanWz = reader.GetDecimal(p_stanwz);
                            int migId = (int)reader.GetDecimal(p_migid);
                            reader.Close();

                            // The counted quantity may not be below the value from
                            // ZwrocStanRZDoRemRyn. For example, with RZ 5, ilosc 3 is rejected
                            // with the reservation message, while ilosc 5 or more goes on to the
                            // update.
                            decimal stanRzRyn = ZwrocStanRZDoRemRyn(art_id, nr_magazynu);
                            if(stanRzRyn > ilosc)
                            {
                                reader.Close();
                                trans.Rollback();
                                wynik.Add(prefiks + ";" + symbol + ";Stan stwierdzony nie może być mniejszy niż stan RZ. Proszę uporządkować rezerwacje");
                                continue;
                            }
                            // ilosc is passed unchanged here, whereas ZeskanujArtykulRyn passes
                            // the current stan_stwierdzony plus the scanned amount. Only -1 from
                            // AktualizujArtykulRemanentRyn is treated as failure.
                            int modif = AktualizujArtykulRemanentRyn(art_id, nr_magazynu, ilosc, uwagi, uzyt_id, false, conn);
                            if (modif == -1)
                            {
                                reader.Close();
                                trans.Rollback();
                                wynik.Add(prefiks + ";" + symbol + ";Wystąpił błąd podczas aktualizacji artykułu");
                                continue;
                            }
                        }
                        else
                        {
                            // An article with no current snapshot row is reported, but its empty
                            // transaction is still committed and the loop moves on.
                            wynik.Add(prefiks + ";" + symbol + ";Nie znaleziono artykułu w migawce");
                        }
                        reader.Close();
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // On any exception the reader is closed if still open and only this line
                        // is rolled back. The error is logged under the name ImportujStany, and
                        // the line gets a generic import error message.
                        if (reader != null && !reader.IsClosed)
                        {
                            reader.Close();
                        }
                        trans.Rollback();
                        SVLog log = new SVLog();
                        log.ZapiszBlad("ImportujStany", "", ex);
                        wynik.Add(prefiks + ";" + symbol + ";Wystąpił błąd podczas importu");
                    }
                }
                return wynik.ToArray();
            }
        }

        public string PodsumowanieRemRyn(int nr_magazynu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The result is "ilosc|wartosc|ilosc2|wartosc2" over current snapshot rows that
                // have data_zmiany set. This first query sums shortages (roznica < 0) valued at
                // cena_zakupu_fifo and keeps their negative sign. For example, rows of -2 at price
                // 10 and -1 at price 5 give ilosc -3 and wartosc -25.
                string query = @"select sum(roznica) as ilosc,
										sum((roznica)*cena_zakupu_fifo) as wartosc
									from remanent_snapshot rs, magazyn m
									where rs.nr_magazynu=m.nr_magazynu and rs.art_id=m.art_id 
										 and roznica < 0 and ostatni='T' and rs.data_zmiany is not null
										and m.nr_magazynu=" + nr_magazynu.ToString();

                PgSqlCommand cmd = new PgSqlCommand(query, conn);
                PgSqlDataReader reader = cmd.ExecuteReader();
                // An aggregate without GROUP BY always returns one row, so the result of Read is
                // not checked. With no matching rows both sums are NULL and the values stay 0.
                reader.Read();
                decimal ilosc = 0, wartosc = 0;
                if (!reader.IsDBNull(reader.GetOrdinal("ilosc")))
                {
                    ilosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString());
                }
                if (!reader.IsDBNull(reader.GetOrdinal("wartosc")))
                {
                    wartosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("wartosc")).ToString());
                }
                reader.Close();

                decimal ilosc2 = 0, wartosc2 = 0;
                // The second query sums surpluses (roznica > 0) valued at cena_zakupu_ostatnia,
                // not the FIFO price. Math.Abs keeps them positive, so a single row of 4 at price
                // 3 gives ilosc2 4 and wartosc2 12.
                query = @"select sum(roznica) as ilosc,
										sum((roznica)*cena_zakupu_ostatnia) as wartosc
									from remanent_snapshot rs, magazyn m
									where rs.nr_magazynu=m.nr_magazynu and rs.art_id=m.art_id 
										 and roznica > 0 and ostatni='T' and rs.data_zmiany is not null
										and m.nr_magazynu=" + nr_magazynu.ToString();

                cmd = new PgSqlCommand(query, conn);
                reader = cmd.ExecuteReader();
                reader.Read();
                if (!reader.IsDBNull(reader.GetOrdinal("ilosc")))
                {
                    ilosc2 = Math.Abs(decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString()));
                }
                if (!reader.IsDBNull(reader.GetOrdinal("wartosc")))
                {
                    wartosc2 = Math.Abs(decimal.Parse(reader.GetValue(reader.GetOrdinal("wartosc")).ToString()));
                }
                reader.Close();
                // Shortage values come first, then surplus values, each formatted with
                // decimal.ToString under the current culture.
                return ilosc.ToString() + "|" + wartosc.ToString() + "|" + ilosc2.ToString() + "|" + wartosc2.ToString();
            }
        }

        public string PodsumowanieRemKomis(int nr_magazynu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Returns the same four-part result as PodsumowanieRemRyn, but over
                // remanent_komis. Here the difference is computed as stan_stwierdzony minus
                // stan_calkowity, and there is no ostatni or data_zmiany filter, so every row of
                // the warehouse counts. For example, stated 3 against total 5 at FIFO price 8 adds
                // -2 and -16 to the shortage half.
                string query = @"select 
										sum(rk.stan_stwierdzony-rk.stan_calkowity) as ilosc, 
										sum((rk.stan_stwierdzony-rk.stan_calkowity)*cena_zakupu_fifo) as wartosc
									from remanent_komis rk, magazyn m
									where rk.nr_magazynu=m.nr_magazynu and rk.art_id=m.art_id 
										and rk.stan_stwierdzony-rk.stan_calkowity < 0 
										and m.nr_magazynu=" + nr_magazynu.ToString();

                PgSqlCommand cmd = new PgSqlCommand(query, conn);
                PgSqlDataReader reader = cmd.ExecuteReader();
                reader.Read();
                decimal ilosc = 0, wartosc = 0;
                if (!reader.IsDBNull(reader.GetOrdinal("ilosc")))
                {
                    ilosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString());
                }
                if (!reader.IsDBNull(reader.GetOrdinal("wartosc")))
                {
                    wartosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("wartosc")).ToString());
                }
                reader.Close();

                decimal ilosc2 = 0, wartosc2 = 0;
                // Surpluses are valued at cena_zakupu_ostatnia and made positive with Math.Abs, as
                // in the snapshot summary.
                query = @"select sum(rk.stan_stwierdzony-rk.stan_calkowity) as ilosc,
							sum((rk.stan_stwierdzony-rk.stan_calkowity)*cena_zakupu_ostatnia) as wartosc
						from remanent_komis rk, magazyn m
						where rk.nr_magazynu=m.nr_magazynu and rk.art_id=m.art_id 
							and rk.stan_stwierdzony-rk.stan_calkowity > 0
							and m.nr_magazynu=" + nr_magazynu.ToString();

                cmd = new PgSqlCommand(query, conn);
                reader = cmd.ExecuteReader();
                reader.Read();
                if (!reader.IsDBNull(reader.GetOrdinal("ilosc")))
                {
                    ilosc2 = Math.Abs(decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString()));
                }
                if (!reader.IsDBNull(reader.GetOrdinal("wartosc")))
                {
                    wartosc2 = Math.Abs(decimal.Parse(reader.GetValue(reader.GetOrdinal("wartosc")).ToString()));
                }
                reader.Close();
                return ilosc.ToString() + "|" + wartosc.ToString() + "|" + ilosc2.ToString() + "|" + wartosc2.ToString();
            }
        }

        /// <summary>
        /// Załadowanie artykułów do eksportu
        /// </summary>
        /// <param name="nr_magazynu"></param>
        /// <returns></returns>
        public string[] ZaladujArtykulyDoEksportuRemanentRyn(int nr_magazynu, bool tylko_roznice)
        {
            // Returns one entry per article with a current snapshot row in this warehouse. On any
            // exception it returns null instead, so callers must handle null as well as an empty
            // array.
            List<string> wynik = new List<string>();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string query_roznice = "";
                // With tylko_roznice, the appended filter drops rows whose roznica is zero.
                if (tylko_roznice)
                {
                    query_roznice = " and (roznica<>0) ";
                }

                try
                {

                    // Rows are limited to ostatni='T', so only the current snapshot row of each
                    // article is exported.
                    PgSqlDataReader reader = new PgSqlCommand(@"select a.art_id,
															a.prefiks,
															a.indeks,
															a.nazwa,
															rs.stan_calkowity as stan_calk,
															rs.stan_wz as stan_wz, 										
															rs.stan_stwierdzony,
															rs.rs_id,
															rs.uzyt_id,
															rs.czy_roznica,
															m.cena_zakupu_fifo
															from artykul a, magazyn m, remanent_snapshot rs
															where m.art_id=rs.art_id and m.nr_magazynu=rs.nr_magazynu and rs.ostatni='T' and 
																a.art_id=m.art_id and m.nr_magazynu=" + nr_magazynu.ToString() + query_roznice, conn).ExecuteReader();

                    while (reader.Read())
                    {
                        // Every column is converted with ToString, so NULL values such as a
                        // missing uzyt_id become empty strings.
                        string art_id = reader.GetValue(reader.GetOrdinal("art_id")).ToString();
                        string prefiks = reader.GetValue(reader.GetOrdinal("prefiks")).ToString();
                        string indeks = reader.GetValue(reader.GetOrdinal("indeks")).ToString();
                        string nazwa = reader.GetValue(reader.GetOrdinal("nazwa")).ToString();
                        string stan_calk = reader.GetValue(reader.GetOrdinal("stan_calk")).ToString();
                        string stan_wz = reader.GetValue(reader.GetOrdinal("stan_wz")).ToString();
                        string cena_zakupu_fifo = reader.GetValue(reader.GetOrdinal("cena_zakupu_fifo")).ToString();
                        string stan_stwierdzony = reader.GetValue(reader.GetOrdinal("stan_stwierdzony")).ToString();
                        string uzyt_id = reader.GetValue(reader.GetOrdinal("uzyt_id")).ToString();
                        string czy_roznica = reader.GetValue(reader.GetOrdinal("czy_roznica")).ToString();

                        // The 19 fields are positional: art_id, empty, prefiks, indeks, nazwa,
                        // stan_calk, stan_wz, "0", stan_stwierdzony, empty, uzyt_id, two empties,
                        // two "0", FIFO price, czy_roznica, empty, "0". Adding or removing a field
                        // shifts every later position.
                        wynik.Add(ZbudujStringDoListy(new string[] {    art_id,
                                                                "",
                                                                prefiks,
                                                                indeks,
                                                                nazwa,
                                                                stan_calk,
                                                                stan_wz,
                                                                "0",
                                                                stan_stwierdzony,
                                                                "",
                                                                uzyt_id,
                                                                "",
                                                                "",
                                                                "0",
                                                                "0",
                                                                cena_zakupu_fifo.ToString(),
                                                                czy_roznica,
                                                                "",
                                                                "0"
                        }));
                    }
                    reader.Close();
                    return wynik.ToArray();
                }
                catch (Exception ex)
                {
                    // The error is logged under ZaladujArtykulyDoEksportuRemanent, the same name
                    // the komis variant uses.
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZaladujArtykulyDoEksportuRemanent", "", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Załadowanie arukułów do eksportu dla komisowego
        /// </summary>
        /// <param name="nr_magazynu"></param>
        /// <returns></returns>
        public string[] ZaladujArtykulyDoEksportuRemanentKomis(int nr_magazynu, bool tylko_roznice)
        {
            List<string> wynik = new List<string>();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string query_roznice = "";
                if (tylko_roznice)
                {
                    // remanent_komis has no roznica column in these queries, so the filter
                    // compares stan_stwierdzony with stan_calkowity directly.
                    query_roznice = " and (rk.stan_stwierdzony - rk.stan_calkowity<>0) ";
                }

                try
                {

                    // The left join adds one row per distinct (rk_id, uzyt_id) pair from
                    // remanent_komis_skan. An article scanned by two users is therefore exported
                    // twice, once per user, and an unscanned article appears once with an empty
                    // user.
                    PgSqlDataReader reader = new PgSqlCommand(@"select a.art_id,
														a.prefiks,
														a.indeks,
														a.nazwa,
														rk.stan_calkowity as stan_calk,										
														rk.stan_stwierdzony,
														rk.rk_id,
														userID as user,
														m.cena_zakupu_fifo
													from artykul a, magazyn m, remanent_komis rk
														left join (select rks.rk_id, rks.uzyt_id as userID from remanent_komis_skan rks group by rks.rk_id, userID) skan on skan.rk_id = rk.rk_id
													where m.art_id=rk.art_id 
														and m.nr_magazynu=rk.nr_magazynu 
														and a.art_id=m.art_id 
														and m.nr_magazynu=" + nr_magazynu.ToString() + query_roznice, conn).ExecuteReader();

                    while (reader.Read())
                    {
                        string art_id = reader.GetValue(reader.GetOrdinal("art_id")).ToString();
                        string prefiks = reader.GetValue(reader.GetOrdinal("prefiks")).ToString();
                        string indeks = reader.GetValue(reader.GetOrdinal("indeks")).ToString();
                        string nazwa = reader.GetValue(reader.GetOrdinal("nazwa")).ToString();
                        string stan_calk = reader.GetValue(reader.GetOrdinal("stan_calk")).ToString();
                        string cena_zakupu_fifo = reader.GetValue(reader.GetOrdinal("cena_zakupu_fifo")).ToString();
                        string stan_stwierdzony = reader.GetValue(reader.GetOrdinal("stan_stwierdzony")).ToString();
                        string uzyt_id = reader.GetValue(reader.GetOrdinal("user")).ToString();

                        // This layout has 17 fields, with no stan_wz or czy_roznica.
                        // stan_stwierdzony sits at index 7 here, against 8 in the snapshot export,
                        // and the FIFO price at 14 instead of 15.
                        wynik.Add(ZbudujStringDoListy(new string[] {    art_id,
                                                                "",
                                                                prefiks,
                                                                indeks,
                                                                nazwa,
                                                                stan_calk,
                                                                "0",
                                                                stan_stwierdzony,
                                                                "",
                                                                uzyt_id,
                                                                "",
                                                                "",
                                                                "0",
                                                                "0",
                                                                cena_zakupu_fifo.ToString(),
                                                                "",
                                                                "0"
                        }));
                    }
                    reader.Close();
                    return wynik.ToArray();
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZaladujArtykulyDoEksportuRemanent", "", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Odczytanie rs_id po trzech parametrach
        /// </summary>
        /// <param name="art_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="mig_id"></param>
        /// <returns></returns>
        public int OdczytajRS_IDRyn(int art_id, int nr_magazynu, int mig_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // This query does not filter on ostatni, so it finds the row for the given mig_id
                // even when that snapshot row is not the current one.
                PgSqlCommand cmd = new PgSqlCommand("select rs_id from remanent_snapshot where art_id=:aid and nr_magazynu=:nrm and mig_id=:migid", conn);
                cmd.Parameters.AddWithValue("aid", art_id);
                cmd.Parameters.AddWithValue("nrm", nr_magazynu);
                cmd.Parameters.AddWithValue("migid", mig_id);

                object wynik = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches, and DBNull, whose ToString is
                // empty, for a NULL value. Both cases return 0, meaning not found. If several rows
                // match, the first one is used.
                if (wynik != null && wynik.ToString() != "")
                {
                    return int.Parse(wynik.ToString());
                }
                return 0;
            }
        }

        public bool NowaPozycjaMinusRRyn(int art_id, int nr_magazynu, decimal ilosc, decimal cena,
            int dokmag_id, int waluta_dom, char sztywna_cena, int uzyt_id, string nazwa, int filia_id, int sposob_podsumowania)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The reservation is delegated to SVSprzedaz.RezerwacjaArtykuluNaMagazynie, which
                // receives this method's connection as conn. Its work therefore runs on the
                // connection whose transaction is opened here.
                SVSprzedaz sprzedaz = new SVSprzedaz();

                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // The same cena is given for both price arguments, and the remaining options
                    // are fixed literals for this path. The call's return value is not inspected;
                    // only an exception counts as failure.
                    sprzedaz.RezerwacjaArtykuluNaMagazynie(art_id, nr_magazynu, ilosc, false, false, 0, cena, cena,
                        dokmag_id, waluta_dom, 0, sztywna_cena, uzyt_id, 'N', nazwa, filia_id, "", sposob_podsumowania,
                        skads: true, skad: 0, mamZablokowanyWiersz: true, czyPowstalyZKonwersji: false, kurs: 0, konieczneZablokowanyMagazyn: false, conn: conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // On failure the transaction is rolled back, the error is logged under
                    // NowaPozycjaMinusR and false is returned.
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("NowaPozycjaMinusR", "", ex);
                    return false;
                }
            }
        }



        /// <summary>
        /// Przypisanie stanu do artykulu w remanencie i plan
        /// </summary>
        /// <param name="art_id"></param>
        /// <param name="ilosc"></param>
        public string ZeskanujArtykulRyn(int art_id, int nr_magazynu, string kod, int ilosc, int uzyt_id,
                                            int filia_id, int? lokalizacjaId)
        {
            // Return codes: "0" for an unknown barcode and "-1" for an error. "R|" when
            // DodajArtDoMigawki returns 2, "B|" plus the lock message, and "N|" when there is no
            // current row or nothing was updated. "Z|" when zerowanie is "N"; otherwise the string
            // from OdswiezArtykulZMigawkiRyn.
            using (PgSqlConnection conn = GetConnectionPostG())
            {

                //szukanie artykulu po kodzie
                if (kod != "" && art_id == 0)
                {
                    // The barcode is looked up only when art_id is 0. A nonzero art_id takes
                    // precedence, and kod is then used only in the error log.
                    PgSqlCommand cmdart = new PgSqlCommand(@"select a.art_id from ARTYKUL a, artykul_kodkreskowy k 
								where a.art_id = k.art_id and k.kod_kreskowy = :kod", conn);
                    cmdart.Parameters.AddWithValue("kod", kod);

                    object wynikart = cmdart.ExecuteScalar();

                    // A barcode shared by several articles resolves to the first row ExecuteScalar
                    // returns.
                    if (wynikart.IsNotEmpty())
                        art_id = wynikart.ToInt();
                    else
                        return "0";
                }

                // sprawdzenie czy w migawce znajduje sie aktualny stan dla pozycji - jeśli nie to artykuł jest dodany
                if (!SprawdzCzyArtykulJuzWMigawce(art_id, filia_id, nr_magazynu))
                {
                    // A result of 0 from DodajArtDoMigawki ends with "-1" and 2 ends with "R|".
                    // Any other value continues to the lock.
                    int newesc = DodajArtDoMigawki(conn, art_id, filia_id, nr_magazynu, uzyt_id);
                    if (newesc == 0)
                    {
                        return "-1";
                    }
                    if (newesc == 2)
                    {
                        return "R|";
                    }
                }

                // The snapshot row is locked through ZablokujArtykulWMigawceRyn before its
                // quantity is read. A non-empty return is the refusal text, which is passed back
                // after "B|".
                string blokada = ZablokujArtykulWMigawceRyn(nr_magazynu, art_id, 0);
                if (blokada != "")
                {
                    return "B|" + blokada;
                }

                // zczytanie informacji o artykule (jego stanie) bedzie używane w dalszej czesci
                decimal stanStwierdz = 0m;
                int rs_id = 0;
                string zerowanie = "N";
                PgSqlCommand commandArtykul = new PgSqlCommand(@"select stan_stwierdzony, rs_id, zerowanie from remanent_snapshot where ostatni='T' and nr_magazynu=:nrmag and art_id=:aid", conn);
                commandArtykul.Parameters.AddWithValue("nrmag", nr_magazynu);
                commandArtykul.Parameters.AddWithValue("aid", art_id);
                PgSqlDataReader reader = commandArtykul.ExecuteReader();
                // If there is no current row, "N|" is returned; rs_id is still 0 at this point.
                if (reader.HasRows)
                {
                    reader.Read();
                    stanStwierdz = reader.GetDecimal(0);
                    rs_id = (int)reader.GetDecimal(1);
                    zerowanie = reader.GetString(2);
                    reader.Close();
                }
                else
                {
                    reader.Close();
                    return "N|";
                }

                // When zerowanie is "N" the scan is refused with "Z|", and the lock is released
                // before returning.
                if (zerowanie == "N")
                {
                    OdblokujArtykulSnapshotRyn(rs_id);
                    return "Z|";
                }

                // aktualizacja stanu artykulu ( definiowanego na podstawie migawki + ilosc wprowadzona w edursorze)
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // The new stated quantity is the current one plus the scanned amount: stated 7
                    // with ilosc 3 writes 10, and a negative ilosc lowers it. A result of 0 means
                    // nothing was updated and returns "N|". A result of -1 raises an exception
                    // handled below.
                    int modif = AktualizujArtykulRemanentRyn(art_id, nr_magazynu, stanStwierdz + ilosc, "", uzyt_id, false, conn);
                    if (modif == 0)
                    {
                        trans.Rollback();
                        OdblokujArtykulSnapshotRyn(rs_id);
                        return "N|";
                    }

                    if (modif == -1)
                    {
                        throw new Exception("Błąd aktualizacji stanu w migawce");
                    }

                    // zapisanie skana 
                    ZapiszPojedynczySkanRyn(rs_id, ilosc, uzyt_id, lokalizacjaId, conn);

                    // jeśli wszystko jest ok to zatwierdza transakcje w bazie danych
                    trans.Commit();

                    // The lock is released only after the commit, so the quantity update and the
                    // scan row are both saved while the row is still locked.
                    OdblokujArtykulSnapshotRyn(rs_id);

                    // odczytanie artykulu dla remanentu (od razu zostanie wyswietlony na liscie w aplikacji)
                    return OdswiezArtykulZMigawkiRyn(rs_id);
                }
                catch (Exception ex)
                {
                    // Any failure, including a failed scan insert, rolls back both the quantity
                    // update and the scan row. The lock is then released and the error is logged
                    // with art_id and kod.
                    trans.Rollback();
                    OdblokujArtykulSnapshotRyn(rs_id);
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZeskanujArtykul", "art_id=" + art_id.ToString() + ", kod=" + kod, ex);
                    return "-1";
                }
            }
        }

        /// <summary>
        /// Zapiasnie skanu w tabeli skanow
        /// </summary>
        /// <param name="rs_id"></param>
        /// <param name="ilosc"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private int ZapiszPojedynczySkanRyn(int rs_id, int ilosc, int uzyt_id, int? lokalizacjaId, PgSqlConnection conn)
        {
            // Inserts one scan row stamped with the database server's current_timestamp and
            // returns the new rskan_id. It uses the caller's connection; ZeskanujArtykulRyn calls
            // it inside its open transaction, before commit.
            PgSqlCommand cmd = new PgSqlCommand(@"insert into remanent_skan( rs_id, ilosc, data, uzyt_id, lokalizacja_id)
									values(:rsid, :ilosc, current_timestamp, :uzytid, :lokalizacjaId) returning rskan_id", conn);
            cmd.Parameters.AddWithValue("ilosc", ilosc);
            cmd.Parameters.AddWithValue("rsid", rs_id);
            cmd.Parameters.AddWithValue("uzytid", uzyt_id);
            // lokalizacjaId is nullable and is added as a boxed object value instead of through
            // AddWithValue.
            cmd.Parameters.Add("lokalizacjaId", (object)lokalizacjaId);
            return cmd.ExecuteScalar().ToInt();
        }

        /// <summary>
        /// Załadowanie zeskanowanych danych o artykule
        /// </summary>
        /// <param name="rs_id"></param>
        /// <returns></returns>
        public DataTable ZaladujListeZeskanowanychRyn(int rs_id)
        {
            // This public overload opens and disposes its own connection. The internal overload
            // reuses a connection the caller already holds.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return ZaladujListeZeskanowanychRyn(rs_id, conn);
            }
        }

        /// <summary>
        /// Załadowanie zeskanowanych danych o artykule
        /// </summary>
        /// <param name="rs_id"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        internal DataTable ZaladujListeZeskanowanychRyn(int rs_id, PgSqlConnection conn)
        {
            // The inner join with uzytkownik drops scans whose uzyt_id has no matching user row.
            // No ORDER BY is given, so row order is whatever the database returns.
            PgSqlCommand cmd = new PgSqlCommand(@"select rs.ilosc, rs.data, u.nazwisko_imie, rs.rskan_id
									from remanent_skan rs, uzytkownik u
									where rs.uzyt_id=u.uzyt_id and rs.rs_id=:rsid", conn);
            cmd.Parameters.AddWithValue("rsid", rs_id);
            DataSet ds = new DataSet();
            new PgSqlDataAdapter(cmd).Fill(ds);
            // Fill creates one table for the single select, and that table is returned.
            return ds.Tables[0];
        }

        public bool UsunPozycjeSkanRyn(int rskan_id, int art_id, int nr_magazynu, decimal stan_docelowy, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Deleting the scan and setting the stated quantity share one transaction, so
                // either both are saved or neither is.
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand("delete from remanent_skan where rskan_id=:rskanid", conn);
                    cmd.Parameters.AddWithValue("rskanid", rskan_id);
                    cmd.ExecuteNonQuery();

                    // The quantity is not recomputed from the remaining scans; the caller supplies
                    // stan_docelowy. For example, stated 10 with a deleted scan of 3 is passed as
                    // 7. Only -1 counts as failure, and an rskan_id that matches no row still lets
                    // the update run.
                    if (AktualizujArtykulRemanentRyn(art_id, nr_magazynu, stan_docelowy, "", uzyt_id, false, conn) == -1)
                    {
                        throw new Exception("Błąd usuwania skanu remanentu");
                    }

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure also undoes the delete; the error is logged under
                    // UsunPozycjeSkan and false is returned.
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunPozycjeSkan", "", ex);
                    return false;
                }
            }
        }
    }
}
