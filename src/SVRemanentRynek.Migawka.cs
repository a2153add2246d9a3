/*
 * Builds the data behind a warehouse stocktake snapshot stored in remanent_snapshot. It can work
 * out an article's adjusted reservation level and prepare candidate snapshot rows from magazyn
 * joined with each article's latest snapshot row. Those rows are either returned for review or
 * handed to ZapiszSnapshotRyn, and the method reports articles that have reservations but no
 * snapshot entry. Saved snapshot rows can be read back page by page, or only their difference
 * rows. Single rows can be locked and unlocked for editing through edycja_id, and a stock report
 * can be built. Most public methods open a connection with GetConnectionPostG and pass it to an
 * overload, so internal callers can run several steps on one connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Devart.Data.PostgreSql;
using System.Data;
using Dapper;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Klasa SV dla bazy MBIZ
    /// </summary>
    public partial class SVRemanentRynek : SVDBManager
    {
        /// <summary>
        /// Starts from magazyn.stan_rezerwacji, subtracts the summed ilosc of 'O' document
        /// positions and of 'Y' document positions with status 'Z', then adds the latest snapshot's
        /// roznica only when it is negative. Example: reservation 10, 'O' sum 3, 'Y' sum 2, roznica
        /// -1 gives 10-3-2-1=4; with roznica 5 the result is 5.
        /// </summary>
        public decimal ZwrocStanRZDoRemRyn(int art_id, int nr_magazynu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                decimal stan = 0;
                object o = new PgSqlCommand("select stan_rezerwacji from magazyn where art_id=" + art_id.ToString() + " and nr_magazynu=" + nr_magazynu.ToString(), conn).ExecuteScalar();
                // The null test covers a missing magazyn row; the empty-string test covers a
                // DBNull value, whose ToString is empty, so stan stays 0.
                if ((o != null) && !string.IsNullOrEmpty(o.ToString()))
                {
                    stan = Convert.ToDecimal(o);
                }

                //musimy odjąć ilosci z OD i OR
                o = new PgSqlCommand("select sum(ilosc) from dokument_mag d, pozycja p where d.dokmag_id=p.dokmag_id and d.rodzaj='O' and d.nr_magazynu=" + nr_magazynu.ToString() + " and p.art_id=" + art_id.ToString(), conn).ExecuteScalar();
                // sum() yields NULL when no positions match, which this test turns into "subtract
                // nothing".
                if ((o != null) && !string.IsNullOrEmpty(o.ToString()))
                {
                    stan -= Convert.ToDecimal(o);
                }
                o = new PgSqlCommand("select sum(ilosc) from dokument_mag d, pozycja p where d.dokmag_id=p.dokmag_id and d.rodzaj='Y' and d.nr_magazynu=" + nr_magazynu.ToString() + " and d.status='Z' and p.art_id=" + art_id.ToString(), conn).ExecuteScalar();
                if ((o != null) && !string.IsNullOrEmpty(o.ToString()))
                {
                    stan -= Convert.ToDecimal(o);
                }

                o = new PgSqlCommand("select roznica from remanent_snapshot where ostatni='T' and nr_magazynu=" + nr_magazynu.ToString() + " and art_id=" + art_id.ToString(), conn).ExecuteScalar();
                // The IndexOf("-") test keeps only negative differences; zero or positive roznica
                // values leave stan unchanged.
                if ((o != null) && !String.IsNullOrEmpty(o.ToString()) && o.ToString().IndexOf("-") != -1)

                {
                    stan += Convert.ToDecimal(o);
                }


                return stan;
            }
        }

        #region praca na mig przed migawka
        /// <summary>
        /// Sprawdzenie danych przed migawką i przygotowanie migawki - bez zapisania migawki - tylko filtry 
        /// </summary>
        public string[] SprawdzDanePrzedMigawkaRyn(string filtr, bool roznice_jeszcze_raz, int art_id_src, int nr_magazynu, out string[] lista_rezerwacji)
        {
            // This connection serves only the document-number lookup below;
            // PrzygotujDaneDoMigawkiRyn opens its own.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // With przed_migawka true and force_zapisz_gdy_brak_rz false, nothing is saved:
                // the prepared rows come back as the result, and lista_rezerwacji is filled with
                // the reserved articles that have no snapshot entry yet.
                string[] wynik = PrzygotujDaneDoMigawkiRyn(nr_magazynu, filtr, roznice_jeszcze_raz, 0, 1, art_id_src, false, true, false, false, out lista_rezerwacji);
                // ExecuteScalar returns only the first matching document number, so at most one
                // number is appended per reserved article.
                PgSqlCommand comAttr = new PgSqlCommand(@"select d.numer from artykul a, dokument_mag d, pozycja p
										where p.art_id=a.art_id and p.dokmag_id=d.dokmag_id and d.rodzaj in ('X','O') and a.prefiks_indeks=:prefind and d.nr_magazynu=:nrmag", conn);
                comAttr.Parameters.Add("prefind", PgSqlType.VarChar);
                comAttr.Parameters.AddWithValue("nrmag", nr_magazynu);
                int kk = 0;
                // Each entry has the form prefiks|indeks|stan|, so tt[0]+tt[1] rebuilds the value
                // compared with prefiks_indeks. Example: "AB|123|5|" looks up "AB123", and a found
                // number is appended after the trailing pipe. kk indexes the array because the
                // foreach variable cannot be assigned; writing array elements during foreach over
                // an array is allowed.
                foreach (string s in lista_rezerwacji)
                {
                    string[] tt = s.Split('|');
                    comAttr.Parameters["prefind"].Value = tt[0] + tt[1];
                    object o = comAttr.ExecuteScalar();
                    if (o.IsNotEmpty())
                    {
                        lista_rezerwacji[kk] += o.ToString();
                    }
                    kk++;
                }
                return wynik;
          
            }
        }
        /// <summary>
        /// Stworzenie tabeli ze stanami - poprzez przygotowanie tablic list String. Tablice te mogą zostać potem użyte do zapisania tabeli
        /// W trybie przed migawką - mogą być 2 wyniki-tablice. W pierwszej są artykuły, w drugiej te spod których nie zostały zabrane dokumenty.
        /// </summary>
        /// <param name="conn">połączenie</param>
        /// <param name="filia_id"></param>
        /// <param name="filtr"></param>
        /// <param name="art_id_src"></param>
        /// <param name="zerowanie">czy to zerowanie migawki</param>
        /// <param name="przed_migawka">czy idziemy do przed_migawka czyli nie będziemy tworzyli tabeli snapshota i zgłaszali artykułów, które aktualnie są rezerwowane</param>
        public string[] PrzygotujDaneDoMigawkiRyn(int nr_magazynu, string filtr, bool roznice_jeszcze_raz, int uzyt_id, int filia_id, int art_id_src, bool zerowanie, 
            bool przed_migawka, bool tylko_niezerowe, bool force_zapisz_gdy_brak_rz, out string[] lista_rezerwacji)
        {
            // Wraps the main overload with a fresh connection that is disposed once the rows are
            // returned or saved.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return PrzygotujDaneDoMigawkiRyn(conn, nr_magazynu, filtr, roznice_jeszcze_raz, uzyt_id, filia_id, art_id_src, zerowanie, przed_migawka, tylko_niezerowe, force_zapisz_gdy_brak_rz, out lista_rezerwacji);
            }
        }
        /// <summary>
        /// The filter is checked, a per-article consignment total is put into a temporary table,
        /// and magazyn is read joined with the latest snapshot row. A decision is made per article
        /// and one row string is built for each kept article. The temporary table is dropped, and
        /// then the rows are either saved through ZapiszSnapshotRyn (empty result) or returned. On
        /// any error the outcome is logged and the single value "BLAD" is returned, which callers
        /// must test for.
        /// </summary>
        public string[] PrzygotujDaneDoMigawkiRyn(PgSqlConnection conn, int nr_magazynu, string filtr, bool roznice_jeszcze_raz, int uzyt_id, int filia_id, int art_id_src, bool zerowanie,
            bool przed_migawka, bool tylko_niezerowe, bool force_zapisz_gdy_brak_rz, out string[] lista_rezerwacji)
        {
            // The check runs on the caller's filter text before it is replaced or altered below.
            SprawdzSQLInjection(filtr);

            List<string> wynikk = new List<string>();
            lista_rezerwacji = new string[0];
            if (art_id_src > 0)
            {
                // A positive art_id_src discards the caller's filter completely and limits the
                // whole run to that one article.
                filtr = " a.art_id=" + art_id_src.ToString();
            }
            List<string> lista_rez = new List<string>();



            // Every & becomes %, which in a LIKE pattern matches any run of characters. The same
            // filter text is spliced into both queries below, so it may use only aliases both
            // share (a, m and the plain column names).
            filtr = filtr.Replace("&", "%");
            #region tabela SNAPSHOT, poprzednie pomiary
            PgSqlDataReader reader = null;
            try
            {
                // The temporary table holds, per article, the positive ilosc_na_stanie of
                // positions on '(' documents in this warehouse and the ilosc of linked 'W'
                // positions with document status 'Z' and position status other than 'S'. It lives
                // for the session, so it must be dropped before the same connection runs this
                // method again, or the create fails.
                PgSqlCommand query = new PgSqlCommand(@"create temp table stan_komis_temp as  
                                    select a.art_id, sum(p.ilosc_na_stanie) ilosc_na_stanie, sum(wz.ilosc) stan_wz_komis
                                                            from mbiz.dokument_mag d
                                                            join mbiz.pozycja p on d.dokmag_id = p.dokmag_id
                                                            join mbiz.artykul a on p.art_id = a.art_id
                                                            join mbiz.magazyn m on m.art_id = a.art_id and m.nr_magazynu = d.nr_magazynu
                                                            left outer join (
                                                                        select pozwz.ilosc ilosc, poz_id_pz from mbiz.pozycja pozwz, mbiz.dokument_mag dmwz
                                                                            where dmwz.dokmag_id = pozwz.dokmag_id
                                                                            and pozwz.status <> 'S'
                                                                            and dmwz.status = 'Z'
                                                                            and dmwz.rodzaj = 'W'
																) as wz on p.poz_id = wz.poz_id_pz
													where d.rodzaj = '('
													and d.nr_magazynu =:nrmag
													and p.ilosc_na_stanie > 0
													and " + filtr + @" 
                                                                group by a.art_id", conn);
                query.Parameters.AddWithValue("nrmag", nr_magazynu);
                query.ExecuteNonQuery();
                // stan_c_m and stan_wz_m subtract the consignment totals from magazyn figures. The
                // left join to remanent_snapshot keeps articles that have no snapshot row, for
                // which rs.ostatni is null. Only active articles of rodzaj 'T' or 'R' are read.
                reader = new PgSqlCommand(@"select  
														a.art_id,
														a.prefiks,
														a.indeks,
														a.nazwa,
														m.lokalizacja,
														m.stan_calkowity - coalesce(skt.ilosc_na_stanie, 0) as stan_c_m, 										
														rs.stan_calkowity as stan_c_rs, 										
														m.stan_wz - coalesce(skt.stan_wz_komis,0) as stan_wz_m,
														rs.stan_wz as stan_wz_rs,
														m.stan_rezerwacji,
														rs.stan_stwierdzony,
														rs.uwagi,
														u.login,
														rs.data_zmiany,
														rs.data_wpisu,
														m.cena_zakupu_fifo,
														rs.rs_id,
														a.regeneracja_id,
														rs.mig_id,
														rs.roznica,
														rs.czy_roznica,
														rs.zerowanie,
                                                                                          coalesce(skt.ilosc_na_stanie,0) as stanKomis
														from  magazyn m left outer join remanent_snapshot rs on m.art_id=rs.art_id and m.nr_magazynu=rs.nr_magazynu
                                              left outer join uzytkownik u on u.uzyt_id=rs.uzyt_id
														 left outer join stan_komis_temp skt on m.art_id=skt.art_id,
                                              artykul a
														where (rs.ostatni='T' or rs.ostatni is null) and 
														a.aktywny='T' and a.rodzaj in ('T','R') and
														a.art_id=m.art_id and m.nr_magazynu=" + nr_magazynu.ToString() + " and " + filtr, conn).ExecuteReader();
                while (reader.Read())
                {
                    var art_id = reader["art_id"].ToString();
                    var prefiks = reader["prefiks"].ToString();
                    var indeks = reader["indeks"].ToString();
                    String nazwa = reader["nazwa"].ToString();
                    String lokalizacja = reader["lokalizacja"].ToString();
                    String stan_calk_m = reader["stan_c_m"].ToString();
                    String stan_calk_rs = reader["stan_c_rs"].ToString();
                    String stan_wz_m = reader["stan_wz_m"].ToString();
                    String stan_wz_rs = reader["stan_wz_rs"].ToString();
                    decimal stan_rezerwacji = reader["stan_rezerwacji"].ToDecimal();
                    String uwagi = reader["uwagi"].ToString();
                    String cena_zakupu_fifo = reader["cena_zakupu_fifo"].ToString();
                    string zerowanie_rs = reader["zerowanie"].ToString();
                    // A null regeneracja_id is written out as "0".
                    string regeneracja_id = "0";
                    if (!reader.IsDBNull(reader.GetOrdinal("regeneracja_id")))
                    {
                        regeneracja_id = reader["regeneracja_id"].ToString();
                    }
                    String login = "";
                    if (!reader.IsDBNull(reader.GetOrdinal("login")))
                    {
                        login = reader["login"].ToString();
                    }
                    //defaults na wypadek gdyby
                    String stan_calk = stan_calk_m;
                    String stan_wz = stan_wz_m;
                    string data_wpisu = "0";
                    // mig_id 1 is the generation number used for an article seen for the first
                    // time.
                    int mig_id = 1;
                    string czy_roznica = "N";
                    decimal stanKomis = reader["stanKomis"].ToDecimal();
                    if (!reader.IsDBNull(reader.GetOrdinal("data_wpisu")))
                    {
                        // data_wpisu is carried as a ticks string; "0" marks an article that has
                        // no snapshot entry yet.
                        data_wpisu = reader["data_wpisu"].ToDateTime().Ticks.ToString();
                    }
                    // Such an article with positive reservations is listed for the caller but is
                    // still processed below like any other.
                    if (stan_rezerwacji > 0 && data_wpisu == "0")
                    {
                        lista_rez.Add(prefiks + "|" + indeks + "|" + stan_rezerwacji.ToString() + "|"); //dajemy pipeline'y na końcu, potem i tak go dodamy
                    }
                    // Rows with a measured quantity are kept only when data_zmiany is set and
                    // differences are being redone. They are dropped when czy_roznica is 'N'
                    // unless a single article was requested. Unmeasured rows are dropped when
                    // roznice_jeszcze_raz is set.
                    if (!reader.IsDBNull(reader.GetOrdinal("stan_stwierdzony"))) //były pomiary!!
                    {
                        czy_roznica = reader["czy_roznica"].ToString();
                        decimal roznica = reader["roznica"].ToDecimal();

                        if (!reader.IsDBNull("data_zmiany") && reader["data_zmiany"].ToDateTime() > DateTime.MinValue) //była zmiana, czyli jest różnica
                        {
                            String ctrlData = reader["data_zmiany"].ToDateTime().Ticks.ToString();
                            // Example: roznice_jeszcze_raz true, czy_roznica "N", art_id_src 0
                            // skips the row; the same row with art_id_src 42 is kept. With
                            // roznice_jeszcze_raz false every changed, measured row is skipped.
                            if ((czy_roznica == "N" & roznice_jeszcze_raz & art_id_src==0) || !roznice_jeszcze_raz)
                            {
                                continue;
                            }
                            String rs_id = reader["rs_id"].ToString();
                            mig_id = reader["mig_id"].ToInt();

                            String roznica_str = roznica.ToString();


                            // & binds tighter than ||, so this reads (czy_roznica "T" and
                            // roznice_jeszcze_raz) or a single article; either way the row moves
                            // to the next generation, e.g. mig_id 3 becomes 4.
                            if (czy_roznica == "T" & roznice_jeszcze_raz || art_id_src>0)
                            {
                                data_wpisu = "0";
                                mig_id = mig_id + 1;
                            }
                        }
                        else //nie było zmiany, czyli nie ma różnicy
                        {
                            continue;
                        }
                    }
                    else if (roznice_jeszcze_raz)
                    {
                        continue;   //pomijamy artykuły bez rozpoczętej pracy.
                    }
                    // The free quantity is total minus the WZ quantity, floored at zero. Example:
                    // total 10 and WZ 4 give 6, while total 3 and WZ 5 give 0.
                    decimal stan_rem_rs = stan_wz.ToDecimal();
                    decimal stan_rem_m = stan_calk.ToDecimal() < stan_rem_rs ? 0 : stan_calk.ToDecimal() - stan_rem_rs;
                    // The reservation field of every output row is 0.
                    decimal stan_rezerwacji_out = 0;

                    if (tylko_niezerowe && stan_rem_m == 0)
                    {
                        continue;
                    }

                    // The field order here is the row layout that ZapiszSnapshotRyn and the
                    // callers receive: art_id, total, WZ, free quantity, reservation,
                    // regeneracja_id, mig_id, czy_roznica, zerowanie.
                    wynikk.Add(ZbudujStringDoListy(new String[] { art_id, stan_calk, stan_rem_rs.ToString(), stan_rem_m.ToString(), stan_rezerwacji_out.ToString(), regeneracja_id, mig_id.ToString(), czy_roznica, zerowanie_rs }));

                }
                // The reader is closed before the drop runs on the same connection; dropping the
                // table lets a later call on this connection create it again.
                reader.Close();
                new PgSqlCommand(@"drop table stan_komis_temp", conn).ExecuteNonQuery();

                lista_rezerwacji = lista_rez.ToArray();


                
                // Saving happens outside przed_migawka mode, or in that mode when forced and no
                // reserved articles without an entry were found. Example: przed_migawka true,
                // force true and an empty lista_rez saves the snapshot.
                if (!przed_migawka || (force_zapisz_gdy_brak_rz && lista_rez.Count == 0))
                {
                    //Jak idziemy do migawki to zapisanie void 
                    if (!ZapiszSnapshotRyn(nr_magazynu, wynikk.ToArray(), uzyt_id, filia_id, roznice_jeszcze_raz, zerowanie, conn))
                    {
                        // This exception is caught by the handler below, so the caller sees "BLAD"
                        // rather than an exception.
                        throw new Exception("Błąd zapisu migawki");
                    }
                    return new string[0];
                }
                else
                {
                    return wynikk.ToArray();
                }

            }
            catch (Exception er)
            {
                // The log entry carries the filter as altered above, including the single-article
                // form and the & replacement.
                SVLog DBLogger = new SVLog();
                DBLogger.ZapiszBlad("PrzygotujDaneDoMigawki", "filtr=" + filtr, er);
                try
                {
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                    }
                    // "if exists" is needed because the failure may have come before the table was
                    // created; errors during this cleanup are ignored so that "BLAD" is still
                    // returned.
                    new PgSqlCommand(@"drop table if exists stan_komis_temp", conn).ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                return new string[] { "BLAD" };
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Załadowanie danych z migawki wg konfiguracji
        /// </summary>
        /// <param name="sort">nazwa kolumny po której soirtujemy</param>
        /// <param name="wartosc_sortu">wartość</param>
        /// <param name="rs_id">id wiersza migawki, do którego idziemy w sortowaniu - aby odnaleźc miejsce na liście</param>
        /// <param name="rozmiar">rozmiar porcji danych</param>
        /// <param name="filia_id">filia</param>
        /// <param name="nr_magazynu">numer magazynu</param>
        /// <param name="ostatnia">czy idziemy do ostatniej strony</param>
        public String[] ZaladujSnapshotRyn(String sort, String wartosc_sortu, int rs_id, int rozmiar, int filia_id,
            int nr_magazynu,
            bool ostatnia, int tryb, String filtrMig, DateTime filtrData, bool tylko_niezerowe, bool dol_gora, string filtr, out decimal[] lista_stanrez)
        {
            // Public entry point: loads a page of rows for the given warehouse and branch, always
            // with tylko_rs_id false.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return ZaladujSnapshotRyn(sort, wartosc_sortu, rs_id, rozmiar, filia_id,
                     nr_magazynu,
                     ostatnia, tryb, filtrMig, filtrData, tylko_niezerowe, dol_gora, filtr, out lista_stanrez, false, conn);
            }
        }
        /// <summary>
        /// Loads latest snapshot rows (ostatni='T') using keyset paging. The sort value and rs_id
        /// of the last row shown are the start point for the next page. lista_stanrez returns each
        /// row's current magazyn reservation, index for index with the result.
        /// </summary>
        private string[] ZaladujSnapshotRyn(String sort, String wartosc_sortu, int rs_id, int rozmiar, int filia_id,
            int nr_magazynu,
            bool ostatnia, int tryb, String filtrMig, DateTime filtrData, bool tylko_niezerowe, bool dol_gora, string filtr, out decimal[] lista_stanrez, bool tylko_rs_id, PgSqlConnection conn)
        {
            // sort and filtrMig are spliced into the SQL, so they are checked whenever given. sort
            // must not be null, because it is searched for "data" below. filtrMig is appended
            // directly after other conditions and must therefore start with its own "and".
            if (!string.IsNullOrEmpty(sort))
            {
                SprawdzSQLInjection(sort);
            }
            if (!string.IsNullOrEmpty(filtrMig))
            {
                SprawdzSQLInjection(filtrMig);
            }

            String czyRoznica = "";
            // tryb 2 keeps rows flagged with a difference, and tryb 3 keeps rows whose data_zmiany
            // equals DateTime.MinValue (never changed). Any other value adds no condition.
            if (tryb == 2)
            {
                czyRoznica = " and czy_roznica='T' ";
            }
            else if (tryb == 3)
            {
                czyRoznica = " and data_zmiany = :datazero ";
            }

            // Ascending order continues with values greater than the start point and descending
            // with smaller ones. With a filter the comparison includes equality, so the first row
            // matching the filter itself is returned.
            String znak = "<";
            if (dol_gora)
            {
                znak = ">";
                if (filtr != "")
                {
                    znak = ">=";
                }
            }
            else 
            {
                znak = "<";
                if (filtr != "")
                {
                    znak = "<=";
                }
            }
            string dataWpisu = "";
            if (filtrData > DateTime.MinValue)
            {
                dataWpisu = " and date(rs.data_wpisu)=:datawpisu ";
            }
            string niezerowe = "";
            if (tylko_niezerowe)
            {
                niezerowe = " and (rs.stan_calkowity - rs.stan_wz)>0 ";
            }


            String wartoscSortuFormatka = "rs." + sort; //domyślnie nie ma znaczenia
            if (sort.IndexOf("data") != -1)
            {
                wartoscSortuFormatka = @"date_trunc('second', rs." + sort + ") "; //dla daty ucinamy ms
            }
            // The row-value comparison orders by the sort value and then rs_id, so ties continue
            // correctly. Example: the last row shown has stan_wz 5 and rs_id 120; the next
            // ascending page begins at (5,121) or at any larger stan_wz.
            String doPaginy = " and (" + wartoscSortuFormatka + ", rs.rs_id) " + znak + " (:wartosc, " + rs_id.ToString() + ") ";
            String orderKoncowka = " order by rs." + sort + ", rs.rs_id ";
            // prefiks_indeks_rem is compared on its own value, without rs_id as a tie breaker.
            if (sort == "prefiks_indeks_rem")
            {
                doPaginy = " and rs." + sort + znak + " :wartosc ";
                orderKoncowka = " order by rs." + sort;
            }
            //wybrano sortowanie malejące - zmieniamy
            if (!dol_gora)
            {
                doPaginy = " and (" + wartoscSortuFormatka + ", rs.rs_id) " + znak + " (:wartosc, " + rs_id.ToString() + ") ";
                orderKoncowka = " order by rs." + sort + " desc, rs.rs_id desc ";
                if (sort == "prefiks_indeks_rem")
                {
                    doPaginy = " and rs." + sort + znak + " :wartosc ";
                    orderKoncowka = " order by rs." + sort + " desc ";
                }
            }
            // Without a keyset condition the query starts at the beginning of the chosen order,
            // and no "wartosc" parameter is bound below.
            if (ostatnia)
            {
                doPaginy = "";
            }

            String filtrfiltr = "";
            // The filter keeps rows whose sort column is at or after the filter value; whether the
            // first of them really matches is checked after loading.
            if (filtr != "")
            {
                filtrfiltr = " and rs." + sort + " >= :filtr ";
            }
            String nrMagazynu = " and rs.nr_magazynu=" + nr_magazynu.ToString();
            String filiaId = " and rs.filia_id= " + filia_id.ToString();
            // tylko_rs_id fetches exactly the row with that rs_id, ignoring warehouse, branch and
            // order, while still requiring ostatni='T'.
            if (tylko_rs_id)
            {
                doPaginy = " and rs.rs_id=" + rs_id.ToString();
                orderKoncowka = "";
                nrMagazynu = "";
                filiaId = "";
            }
            // The column list comes from selectSnapshot, and the page size is set by limit.
            string qq = selectSnapshot + @"	from remanent_snapshot rs where
					rs.ostatni='T' " + nrMagazynu + filiaId + czyRoznica + filtrMig + dataWpisu + niezerowe + filtrfiltr + doPaginy + orderKoncowka + @" limit " + rozmiar.ToString();

            PgSqlCommand query = new PgSqlCommand(qq, conn);
            if (dataWpisu != "")
            {
                query.Parameters.AddWithValue("datawpisu", filtrData);
            }

            bool data = false;
            if (!tylko_rs_id)
            {
                // For numeric sorts an empty start value becomes -1000000000, or 1000000000 when
                // ostatnia is set, so a first page compares against a bound outside normal
                // quantities.
                if (sort == "stan_calkowity" || sort == "stan_stwierdzony" || sort == "stan_wz" || sort == "roznica" || sort == "stan_calkowity - stan_wz")
                {
                    if (wartosc_sortu == "")
                    {
                        wartosc_sortu = "-1000000000";
                        if (ostatnia)
                        {
                            wartosc_sortu = "1000000000";
                        }

                    }
                    if (doPaginy != "") query.Parameters.AddWithValue("wartosc", wartosc_sortu.ToDecimal());
                }
                else if (sort.Contains("data"))
                {
                    // For date sorts the start value arrives as a ticks string and is turned back
                    // into a DateTime; empty means MinValue, or MaxValue when ostatnia is set.
                    data = true;
                    DateTime ddd = DateTime.MinValue;
                    if (ostatnia)
                    {
                        ddd = DateTime.MaxValue;
                    }
                    if (wartosc_sortu != "")
                    {
                        ddd = new DateTime((long)wartosc_sortu.ToDecimal());
                    }
                    if (doPaginy != "") query.Parameters.AddWithValue("wartosc", ddd);
                }
                else
                {
                    if (doPaginy != "") query.Parameters.AddWithValue("wartosc", wartosc_sortu);
                }
                // A date filter is likewise ticks converted to a DateTime, replaced by MaxValue
                // when ostatnia is set.
                if (filtr != "")
                {
                    if (data)
                    {
                        DateTime ffilt = DateTime.MinValue;
                        if (ostatnia)
                        {
                            ffilt = DateTime.MaxValue;
                        }
                        else
                        {
                            ffilt = new DateTime((long)filtr.ToDecimal());
                        }
                        query.Parameters.AddWithValue("filtr", ffilt);
                    }
                    else
                    {
                        query.Parameters.AddWithValue("filtr", filtr);
                    }
                }
                // datazero is bound only for tryb 3, the only mode whose SQL contains that
                // placeholder.
                if (tryb == 3)
                {
                    query.Parameters.AddWithValue("datazero", DateTime.MinValue);
                }
            }

            List<String> wynik = new List<string>();
            // One scalar query per loaded row reads the current reservation for that article in
            // this warehouse.
            PgSqlCommand comStanRez = new PgSqlCommand("select stan_rezerwacji from magazyn where nr_magazynu=:nrmag and art_id=:artid", conn);
            comStanRez.Parameters.AddWithValue("nrmag", nr_magazynu);
            comStanRez.Parameters.Add("artid", PgSqlType.Int);
            List<decimal> stany_rez = new List<decimal>();
            DataSet ds = new DataSet();
            // The page is loaded completely into the DataSet first, so the reservation query can
            // run on the same connection while iterating.
            new PgSqlDataAdapter(query).Fill(ds);
            bool pierwszy = true;
            lista_stanrez = new decimal[0];
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Because the query uses >=, the first row is the nearest one at or after the
                // filter. If its value does not contain the filter text, nothing matches and an
                // empty result is returned with lista_stanrez empty. Example: filter "AB12" and
                // first value "AC01" give no rows.
                if (!data && filtr != "" && pierwszy && !row[sort].ToString().Contains(filtr)) //nie pasuje to co znalazł, czyli nie ma danych
                {
                    return wynik.ToArray();
                }
                pierwszy = false;
                wynik.Add(ZbudujWierszDR(row));
                if (!tylko_rs_id)
                {
                    // The article id is taken from the first column of the loaded row; in
                    // tylko_rs_id mode no reservations are read and lista_stanrez stays empty.
                    comStanRez.Parameters["artid"].Value = row[0].ToInt();
                    stany_rez.Add(comStanRez.ExecuteScalar().ToDecimal());
                }
            }
            lista_stanrez = stany_rez.ToArray();

            return wynik.ToArray();
        }
        /// <summary>
        /// Załadowanie danych z migawki ze wszystkimi różnicami dla zerowanych artykułów ze wszystkich sejfów
        /// </summary>
        /// <param name="filtr">filtr artykułów</param>
        /// <param name="nr_magazynu">numer magazynu</param>
        /// <param name="filtrMig">dodatkowy filtr migawki</param>
        /// <param name="filtrData">data wpisu</param>
        public String[] ZaladujSnapshotTylkoRozniceRyn(string filtr, int nr_magazynu, String filtrMig, DateTime filtrData)
        {
            // Returns latest rows that are still unchanged (data_zmiany equal to
            // DateTime.MinValue) when the previous generation of the same article (mig_id-1) was
            // flagged with a difference.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                if (!string.IsNullOrEmpty(filtr))
                {
                    SprawdzSQLInjection(filtr);
                }
                if (!string.IsNullOrEmpty(filtrMig))
                {
                    SprawdzSQLInjection(filtrMig);
                }
                


                String dataWpisu = "";
                if (filtrData > DateTime.MinValue)
                {
                    dataWpisu = " and date(rs.data_wpisu)=:datawpisu ";
                }
                // A filter written against artykul and magazyn aliases is rewritten to snapshot
                // columns, e.g. "a.prefiks='AB'" becomes "prefiks_rem='AB'". filtr must be a
                // non-empty condition, since it is joined with "and", and filtrMig must start with
                // its own "and".
                filtr = filtr.Replace("m.lokalizacja_strefa", "regal_rem").Replace("a.prefiks", "prefiks_rem").Replace("a.indeks", "indeks_rem").Replace("a.nazwa", "nazwa_rem").Replace("m.strefa", "strefa_rem");
                // The column list is adapted by plain text replacement: the row number becomes a
                // constant 0, and every occurrence of the listed column names gains the rs.
                // prefix.
                string qq = selectSnapshot.Replace("k.rownumer", "0 as rownumer").Replace("art_id","rs.art_id").Replace("uwagi","rs.uwagi")
                    .Replace("stan_wz as stan_wz_rs","rs.stan_wz as stan_wz_rs").Replace("stan_calkowity","rs.stan_calkowity")
                    + @"	from remanent_snapshot rs where
					(select czy_roznica from remanent_snapshot rss where rss.art_id=rs.art_id and rss.nr_magazynu=rs.nr_magazynu and rss.mig_id=rs.mig_id-1)='T' and
					rs.ostatni='T' and 
					rs.data_zmiany=:datazero and
					rs.nr_magazynu=" + nr_magazynu.ToString() + " and " + filtr + filtrMig + dataWpisu;

                PgSqlCommand query = new PgSqlCommand(qq, conn);
                if (dataWpisu != "")
                {
                    query.Parameters.AddWithValue("datawpisu", filtrData);
                }
                query.Parameters.AddWithValue("datazero", DateTime.MinValue);
                // Each row is turned into its string form by ZbudujWierszODR while the reader is
                // open, and the reader is closed after the last row.
                PgSqlDataReader reader = query.ExecuteReader();
                List<String> wynik = new List<string>();
                while (reader.Read())
                {
                    wynik.Add(ZbudujWierszODR(reader));
                }
                reader.Close();
                return wynik.ToArray();
            }
        }

        /// <summary>
        /// Odświerzenie danych artykułu z migawki
        /// </summary>
        /// <param name="rs_id"></param>
        public String OdswiezArtykulZMigawkiRyn(int rs_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                decimal[] tst;
                // An empty sort passes the checks because "" contains no "data". Page size 1
                // together with tylko_rs_id returns at most the one row, or "" when that rs_id is
                // not a latest row.
                String[] wiersz = ZaladujSnapshotRyn("", "", rs_id, 1, 0, 0, false, 0, "", DateTime.MinValue, false, true, "", out tst, true, conn);
                return wiersz.Length > 0 ? wiersz[0] : "";
            }
        }

        /// <summary>
        /// Zablokowanie artykułu listy przez danego użytkownika. Zwracana nazwa aktualnego blokującego, jeżeli pusta to blokada udana
        /// </summary>
        /// <param name="nr_magazynu"></param>
        /// <param name="art_id"></param>
        /// <param name="uzyt_id"></param>
        /// <returns></returns>
        public string ZablokujArtykulWMigawceRyn(int nr_magazynu, int art_id, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return ZablokujArtykulWMigawceRyn(nr_magazynu, art_id, uzyt_id, conn);
            }
        }
        /// <summary>
        /// Looks up the user named in edycja_id on any snapshot row of this article and warehouse,
        /// latest or not. A name found, including the caller's own, is returned as the holder.
        /// Otherwise edycja_id is set on the latest row and "" signals success.
        /// </summary>
        internal string ZablokujArtykulWMigawceRyn(int nr_magazynu, int art_id, int uzyt_id, PgSqlConnection conn)
        {
            PgSqlCommand com = new PgSqlCommand(@"select nazwisko_imie from uzytkownik u, remanent_snapshot rs
									where u.uzyt_id=rs.edycja_id and rs.nr_magazynu=:nrm and rs.art_id=:aid", conn);
            com.Parameters.AddWithValue("nrm", nr_magazynu);
            com.Parameters.AddWithValue("aid", art_id);

            object o = com.ExecuteScalar();
            if (o.IsNotEmpty())
            {
                return o.ToString();
            }
            else
            {

                com = new PgSqlCommand(@"update remanent_snapshot rs set edycja_id=:uzytid where rs.nr_magazynu=:nrm and rs.art_id=:aid and rs.ostatni='T'", conn);
                com.Parameters.AddWithValue("uzytid", uzyt_id);
                com.Parameters.AddWithValue("nrm", nr_magazynu);
                com.Parameters.AddWithValue("aid", art_id);
                com.ExecuteNonQuery();
                return "";
            }
        }

        /// <summary>
        /// Odblokuj artykuł w migawce
        /// </summary>
        /// <param name="rs_id"></param>
        public void OdblokujArtykulSnapshotRyn(int rs_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                OdblokujArtykulSnapshotRyn(rs_id, conn);
            }
        }
        /// <summary>
        /// Clears the lock by rs_id whoever holds it.
        /// </summary>
        internal void OdblokujArtykulSnapshotRyn(int rs_id, PgSqlConnection conn)
        {
            PgSqlCommand com = new PgSqlCommand(@"update remanent_snapshot rs set edycja_id=null where rs.rs_id=:rsid", conn);
            com.Parameters.AddWithValue("rsid", rs_id);
            com.ExecuteNonQuery();
        }


        /// <summary>
        /// Lists stock positions of documents of rodzaj 'P', 'B', 'A' or '4' in the warehouse, each
        /// increased by quantities of 'V' positions without doksp_id that are linked to it through
        /// pozycja_zrodlo. Only positions whose total is above zero are kept.
        /// </summary>
        public string[] RaportStanowMagRemanentRyn(int nr_magazynu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand com = new PgSqlCommand(@"with stany_wzd as (select pp.art_id, pp.ilosc, pzr.pz_id from dokument_mag dd, pozycja pp, pozycja_zrodlo pzr
								where dd.dokmag_id=pp.dokmag_id and dd.rodzaj ='V' and pp.doksp_id is null and pzr.poz_id=pp.poz_id)
								select * from
								(
								select a.prefiks, a.indeks, a.nazwa, 
								p.ilosc_na_stanie+coalesce( (select sum(ilosc) from stany_wzd where art_id=p.art_id and p.poz_id=pz_id),0) as ilosc_na_stanie,
								p.cena, d.numer 
								from magazyn m, dokument_mag d, pozycja p, artykul a
								 where m.art_id=p.art_id and p.dokmag_id=d.dokmag_id and m.nr_magazynu=d.nr_magazynu and d.rodzaj in ('P','B','A','4')
								and p.art_id=a.art_id and m.nr_magazynu=:nrmag) g
								where ilosc_na_stanie>0", conn);
                com.Parameters.AddWithValue("nrmag", nr_magazynu);
                PgSqlDataReader reader = com.ExecuteReader();
                SortedDictionary<string, string> dane = new SortedDictionary<string, string>();
                while (reader.Read())
                {

                    string prefindeks = reader.GetString(0) + reader.GetString(1);
                    string dummy = "";
                    // Rows share a prefiks and indeks whenever an article has several positions,
                    // so "1" is appended until the key is free. Example: "AB123", then "AB1231",
                    // then "AB12311". Every row is kept, in the dictionary's default string order.
                    while (dane.TryGetValue(prefindeks, out dummy))
                    {
                        prefindeks += "1"; //bo innych kluczy nie było niestety
                    }
                    dane[prefindeks] = ZbudujWierszODR(reader);
                }
                reader.Close();
                string[] wynik = new string[dane.Count];
                dane.Values.CopyTo(wynik, 0);
                return wynik;
            }
        }

    }

}
