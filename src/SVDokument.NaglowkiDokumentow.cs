/*
 * Reads and assembles document headers and related data from a PostgreSQL database for sales
 * documents (dokument_sp), warehouse documents (dokument_mag) and their positions, all inside the
 * partial SVDokument class. Most public methods open their own connection through
 * GetConnectionPostG, run one or a few queries and return a DataTable, a DataSet, a scalar or a
 * pipe-separated string. Some helpers take an already open connection instead, so callers can
 * chain them on one connection, as ZwrocDaneZrodloweDokumentuZD does with
 * ZwrocNumerFakturyDostawcy and ZwrocDanePozycji. Lists of codes passed in as text are turned into
 * bound parameters by ZbudujListeParametrow. UsunKorektePrzygot wraps the deletion of a prepared
 * correction in a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {
        /// <summary>
        /// Follows a position back through its source positions until it reaches a warehouse
        /// document whose rodzaj is 'P', or until no further source is found. Returns four strings:
        /// the supplier invoice number, id_tabeli_kursu, kontr_id and the last position id reached.
        /// The kontr_id argument is not read.
        /// </summary>
        internal string[] ZwrocNumerFakturyDostawcy(int poz_id, int kontr_id, int art_id, decimal cena_pln, string rodzaj_dok, PgSqlConnection conn)
        {
            // Stays "brak" when not even the first lookup finds a source position.
            string nr_dokumentu = "brak";
            char rodzaj = ' ';
            int dokmag_id = 0;
            int id = poz_id;
            int id_treci_vat = 0;
            // Unlike id_treci_vat, this is never reset inside the loop, so it keeps the last
            // non-null kontr_id seen along the chain.
            int kontr = 0;

            string sql_zwrocdokpowiazane, sql_zwrocdokpowiazaneAZ;
            PgSqlDataReader dr = null;

            string sposob_przelicz_linia_wz_f = "";
            // Starting from a position, finds positions with status 'K' in the same sales document
            // and for the same article, follows their koryg_id through POZYCJA_ZRODLO to the
            // source position, and keeps only sources whose price times the document rate, rounded
            // to 2 places, equals cena.
            sql_zwrocdokpowiazane = @"select pozzr.dokmag_id,pozzr.poz_id 
								from pozycja pozpzk,POZYCJA pozkor,POZYCJA pozzr,POZYCJA_ZRODLO pz,
                                            dokument_mag dm 
									where POZzr.POZ_ID = PZ.PZ_ID 
										and PZ.POZ_ID =  POZKOR.koryg_id
										and POZKOR.STATUS = 'K' 
										and POZKOR.DOKSP_ID = POZPZK.DOKSP_ID
										and pozkor.art_id = :art_id
										and round(pozzr.cena  * dm.kurs,2) = :cena
										and pozzr.dokmag_id = dm.dokmag_id 
										" + sposob_przelicz_linia_wz_f + @"										
										and POZPZK.POZ_ID = :poz_id";
            // Variant used when the current document kind is 'A': takes every position of the
            // sales document that holds the given position, for the same article, and returns the
            // source positions linked through POZYCJA_ZRODLO at the same rounded converted price.
            sql_zwrocdokpowiazaneAZ =
@"select pozzr.* from DOKUMENT_MAG dm , POZYCJA pozwzm, POZYCJA_ZRODLO pzr, dokument_sp ds, POZYCJA pozzr
								where POZWZM.DOKSP_ID = ds.doksp_id
								and pozwzm.poz_id = PZR.POZ_ID
								and pozzr.dokmag_id = DM.DOKMAG_ID
								and PZR.PZ_ID = pozzr.poz_id 
								and round(pozzr.cena  * dm.kurs,2) = :cena
								and pozwzm.art_id = :art_id 
								and DS.DOKSP_ID = (select doksp_id from POZYCJA where poz_id =  :poz_id)";
            string sql = "";
            // Only the first step uses the caller's rodzaj_dok. Later steps pick the query from
            // the kind of the document just reached.
            if (rodzaj_dok == "A")
            {
                sql = sql_zwrocdokpowiazaneAZ;
            }
            else
            {
                sql = sql_zwrocdokpowiazane;
            }

            string sql_rodzaj = "select rodzaj,nr_fakt_dostawcy,id_tabeli_kursu, kontr_id from DOKUMENT_MAG where dokmag_id = :dmid ";

            PgSqlCommand docpow = new PgSqlCommand(sql, conn);
            docpow.Parameters.AddWithValue("art_id", art_id);
            docpow.Parameters.AddWithValue("cena", cena_pln);
            docpow.Parameters.Add("poz_id", PgSqlType.Int);

            PgSqlCommand cmd_rodzaj_dok = new PgSqlCommand(sql_rodzaj, conn);
            cmd_rodzaj_dok.Parameters.Add("dmid", PgSqlType.Int);

            // Each pass moves one step back along the chain, and id becomes the source position
            // found. If no 'P' document ever appears, the loop ends only when a lookup returns no
            // row.
            while (rodzaj != 'P')
            {
                docpow.Parameters["poz_id"].Value = id;
                dr = docpow.ExecuteReader();
                // Only the first row is used. With several matching sources and no ORDER BY, which
                // one is taken is up to the database.
                dr.Read();

                if (!dr.HasRows)
                {
                    dr.Close();
                    break;
                }

                // Both values go through ToString and Int32.Parse, so a null in either column
                // would throw here.
                dokmag_id = Int32.Parse(dr.GetValue(dr.GetOrdinal("dokmag_id")).ToString());
                id = Int32.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());

                dr.Close();
                cmd_rodzaj_dok.Parameters["dmid"].Value = dokmag_id;
                dr = cmd_rodzaj_dok.ExecuteReader();
                dr.Read();
                // rodzaj must hold exactly one character, otherwise char.Parse throws.
                rodzaj = char.Parse(dr.GetValue(dr.GetOrdinal("rodzaj")).ToString());
                nr_dokumentu = dr.GetValue(dr.GetOrdinal("nr_fakt_dostawcy")).ToString();

                // Reset on every step, so the returned rate table id belongs to the last document
                // reached, or is 0 when that document has none.
                id_treci_vat = 0;
                if (!dr.IsDBNull(dr.GetOrdinal("id_tabeli_kursu")))
                {
                    id_treci_vat = Int32.Parse(dr.GetValue(dr.GetOrdinal("id_tabeli_kursu")).ToString());
                }

                if (!dr.IsDBNull(dr.GetOrdinal("kontr_id")))
                {
                    kontr = Int32.Parse(dr.GetValue(dr.GetOrdinal("kontr_id")).ToString());
                }

                dr.Close();

                // Chooses the query for the next step from the kind of the document just read.
                if (rodzaj == 'A')
                {
                    docpow.CommandText = sql_zwrocdokpowiazaneAZ;
                }
                else
                {
                    docpow.CommandText = sql_zwrocdokpowiazane;
                }
            }
            // An empty supplier invoice number on the final document is reported the same way as
            // no match at all.
            if (nr_dokumentu == "")
            {
                nr_dokumentu = "brak";
            }

            // The final id is the position reached last, or the original poz_id when the first
            // lookup found nothing.
            return new string[] { nr_dokumentu, id_treci_vat.ToString(), kontr.ToString(), id.ToString() };

        }
        /// <summary>
        /// For each position of the given sales document, builds one pipe-separated line: the row
        /// text from ZbudujWierszODR, then a "|", then the data of the position reached by tracing
        /// its source back with ZwrocNumerFakturyDostawcy.
        /// </summary>
        public string[] ZwrocDaneZrodloweDokumentuZD(int zd_id)
        {
            // One row per position and per source link, carrying the source position id (PZ_ID),
            // the article, the position price and the kind of the source warehouse document.
            string sql = @"select zd.doksp_id, zd.numer, pozzd.poz_id, PZR.PZ_ID,pozzd.art_id, POZZD.CENA,DPZ.RODZAJ,a.prefiks, a.indeks, pozzd.ilosc
                                from dokument_sp zd, pozycja pozzd, POZYCJA_ZRODLO pzr, DOKUMENT_MAG dpz, pozycja ppz, artykul a 
                                    where ZD.doksp_id = POZZD.DOKSP_ID 
                                      and a.art_id = pozzd.art_id
                                      and POZZD.POZ_ID = PZR.POZ_ID
                                      and PZR.PZ_ID = PPZ.POZ_ID 
                                      and DPZ.DOKMAG_ID = PPZ.DOKMAG_ID
                                      and zd.doksp_id = :zd_id";

            List<string> wiersze = new List<string>();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("zd_id", zd_id);
                PgSqlDataReader dr = cmd.ExecuteReader();
                List<object[]> dane = new List<object[]>();

                // Rows are buffered into dane first, so the reader is closed before the follow-up
                // queries run on the same connection.
                while (dr.Read())
                {
                    string wiersz = ZbudujWierszODR(dr);
                    dane.Add(new object[] { wiersz, Int32.Parse(dr["PZ_ID"].ToString()),
                    Int32.Parse(dr["art_id"].ToString()),
                    decimal.Parse(dr["cena"].ToString()),
                    dr["rodzaj"].ToString() });
                }

                dr.Close();

                foreach (object[] d in dane)
                {
                    // The source position id, article, price and source document kind become the
                    // starting point of the trace. x[3] is the position id the trace ended on.
                    string[] x = ZwrocNumerFakturyDostawcy((int)d[1], 
                    0, (int)d[2],
                    (decimal)d[3],
                    (string)d[4],
                    conn);

                    // When ZwrocDanePozycji finds no row, the line ends with a bare "|".
                    wiersze.Add((string)d[0] + "|" + ZwrocDanePozycji(Int32.Parse(x[3].ToString()), conn));
                }
            }

            return wiersze.ToArray();
        }
        /// <summary>
        /// Returns cena|ilosc|kurs|currency symbol|supplier invoice number|warehouse document
        /// number for one position, joining the position to its sales document, warehouse document
        /// and currency. Returns an empty string when no row matches.
        /// </summary>
        public string ZwrocDanePozycji(int poz_id, PgSqlConnection conn)
        {
            PgSqlCommand cmd_dokumenty_zrodlowe =
                new PgSqlCommand(
@"select p.cena, p.ilosc, ds.kurs, W.SYMBOL, DS.NR_FAKT_DOSTAWCY, DM.NUMER
                                            from pozycja p ," +
                                          "dokument_sp ds," +
                                          @"dokument_mag dm, S_WALUTA w 
                                                    where p.doksp_id = ds.doksp_id" +
                                              @"
                                                    and p.dokmag_id = dm.dokmag_id 
                                                    and DS.NR_WALUTY = W.NR_WALUTY
                                                    and poz_id  = " + poz_id, conn);
            string pozycja = "";
            PgSqlDataReader dr_zr = cmd_dokumenty_zrodlowe.ExecuteReader();
            if (dr_zr.Read())
            {
                // The decimals are parsed from text and written back with the current culture's
                // formatting.
                pozycja = decimal.Parse(dr_zr["cena"].ToString()).ToString() + "|" +
                    decimal.Parse(dr_zr["ilosc"].ToString()).ToString() + "|" +
                    decimal.Parse(dr_zr["kurs"].ToString()).ToString() + "|" +
                    dr_zr["SYMBOL"].ToString() + "|" +
                    dr_zr["nr_fakt_dostawcy"].ToString() + "|" +
                    dr_zr["numer"].ToString();
            }

            dr_zr.Close();
            return pozycja;
        }



        /// <summary>
        /// Lists warehouse documents of rodzaj 'W' or '3' with status 'Z' that still have open
        /// positions (status 'O') not yet assigned to a sales document. The list is filtered by
        /// contractor, target codes, branch and by warehouses flagged for the chosen use.
        /// </summary>
        public DataTable ZaladujWZDoFakturowania(int kontr_id, string docelowo_in, int filia_id, string nipx)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                SprawdzSQLInjection(docelowo_in);

                string spolka_zal_kontr_id_sql = "";
                // With a tax number given, the contractor filter covers every branch that
                // ZwrocOddzialyPoNIP returns for it, and kontr_id is ignored.
                if (nipx != "")
                {
                    spolka_zal_kontr_id_sql = " dm.kontr_id in (";
                    SVKontrahent k = new SVKontrahent();
                    foreach (int kid in k.ZwrocOddzialyPoNIP(nipx, conn))
                    {
                        spolka_zal_kontr_id_sql = spolka_zal_kontr_id_sql + kid.ToString() + ",";
                    }
                    // Drops the trailing comma. For example, ids 4 and 9 give " dm.kontr_id in
                    // (4,9) ".
                    spolka_zal_kontr_id_sql = spolka_zal_kontr_id_sql.Substring(0, spolka_zal_kontr_id_sql.Length - 1);
                    spolka_zal_kontr_id_sql += ") ";
                }
                else
                {
                    spolka_zal_kontr_id_sql = " dm.kontr_id=" + kontr_id;
                    // kontr_id 0 selects documents without a contractor instead of matching id 0.
                    if (kontr_id == 0)
                    {
                        spolka_zal_kontr_id_sql = " dm.kontr_id is null ";
                    }
                }

                string kolumna_magazynu = "";
                // Any list containing F or G, including "'F','G','N'", filters warehouses on
                // do_sprzedazy. Anything else, such as "'N'", uses do_rozchod_wew.
                if (docelowo_in == "'F','G','N'")
                {
                    kolumna_magazynu = "do_sprzedazy";
                }
                else if (docelowo_in.IndexOfAny(new char[] { 'F', 'G' }) != -1)
                {
                    kolumna_magazynu = "do_sprzedazy";
                }
                else
                {
                    kolumna_magazynu = "do_rozchod_wew";
                }

                PgSqlCommand cmd_wz = new PgSqlCommand(string.Empty, conn);
                // docelowo_in arrives as quoted codes such as "'F','G'" and becomes
                // ":docelowo0,:docelowo1" with values F and G.
                string docelowo_sql = ZbudujListeParametrow(cmd_wz, "docelowo", docelowo_in);
                // DISTINCT collapses the one-row-per-position result of the pozycja join to one
                // row per document. Amounts are converted with the document rate and rounded to 2
                // places, and obsluzono falls back to '0' when there is no wydanie_wz_blokada row.
                cmd_wz.CommandText =
@"select distinct dm.numer, round(dm.netto*dm.kurs,2) as netto, round(dm.vat*dm.kurs,2) as vat, dm.data_wystawienia, dm.docelowo, dm.dokmag_id, dm.skonto,
														dm.uwagi, dm.znacznik_mag, dm.sposob_przelicz, coalesce(wwb.obsluzono, '0') as obsluzono, dm.nr_magazynu 
													from pozycja p, 
														dokument_mag dm left outer join wydanie_wz_blokada wwb on dm.dokmag_id=wwb.dokmag_id 
													where dm.rodzaj in ('W','3') and 
														dm.status='Z' and " + spolka_zal_kontr_id_sql + @" and dm.dokmag_id=p.dokmag_id 
														and p.doksp_id is null and p.status='O'
														 and p.docelowo in (" + docelowo_sql + ") and dm.filia_id = " + filia_id +
                    " and dm.nr_magazynu in (select nr_magazynu from s_magazyn where " + kolumna_magazynu + " = 'T') ";
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd_wz);

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }
        /// <summary>
        /// Same kind of list for documents of rodzaj 'V' from warehouses flagged do_rozchod_wew.
        /// Contractor and branch are bound parameters, and kontr_id_odbiorca is always returned as
        /// null.
        /// </summary>
        public DataTable ZaladujWZDNaRW(int kontr_id, int filia_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string sql = @"select distinct dm.numer, round(dm.netto*dm.kurs,2) as netto, round(dm.vat*dm.kurs,2) as vat, dm.data_wystawienia, dm.docelowo, dm.dokmag_id, dm.skonto,
														dm.uwagi, dm.znacznik_mag, null as kontr_id_odbiorca, sposob_przelicz, dm.nr_magazynu 
													from dokument_mag dm, pozycja p
													where dm.rodzaj = 'V' and dm.status='Z' and dm.kontr_id=:kid
													and dm.dokmag_id=p.dokmag_id and p.doksp_id is null and p.status='O'
													and dm.filia_id = :fid
													and dm.nr_magazynu in (select nr_magazynu from s_magazyn where do_rozchod_wew = 'T')";

                PgSqlCommand cmd_dane_dok_zrodl = new PgSqlCommand(sql, conn);


                cmd_dane_dok_zrodl.Parameters.AddWithValue("kid", kontr_id);
                cmd_dane_dok_zrodl.Parameters.AddWithValue("fid", filia_id);


                PgSqlDataAdapter adapter = new PgSqlDataAdapter(cmd_dane_dok_zrodl);


                DataSet ds = new DataSet();
                adapter.Fill(ds);

                return ds.Tables[0];
            }
        }
        /// <summary>
        /// Lists sales documents with status 'Z' of the given kinds for one contractor and branch.
        /// It also fills miesiac_vat with the month data from ZwrocDatyWZdlaVAT.
        /// </summary>
        public DataTable ZaladujNiewydrukowaneDokumentySp(int kontr_id, string rodzaj, int filia_id)
        {
            SprawdzSQLInjection(rodzaj);

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // As in ZaladujWZDoFakturowania, kontr_id 0 means documents with no contractor.
                string kontr_borg_id_sql = " kontr_id=" + kontr_id;
                if (kontr_id == 0)
                {
                    kontr_borg_id_sql = " kontr_id is null ";
                }

                PgSqlCommand cmd_sp = new PgSqlCommand(string.Empty, conn);
                string rodzaj_sql = ZbudujListeParametrow(cmd_sp, "rodzaj", rodzaj);
                // The empty miesiac_vat column exists only so the loop below has a string column
                // to fill.
                cmd_sp.CommandText =
@"select numer, round(netto*kurs,2) as netto, round(vat*kurs,2) as vat, doksp_id, data_wystawienia,
														rodzaj, skonto, status, uwagi, '' miesiac_vat  from dokument_sp
													where status='Z' and rodzaj in (" + rodzaj_sql + ") and " + kontr_borg_id_sql + " and filia_id = " + filia_id;
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd_sp);
                DataSet ds = new DataSet();
                da.Fill(ds);

                // Runs one extra query per returned document, on the same connection, after Fill
                // has finished reading.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dr["miesiac_vat"] = ZwrocDatyWZdlaVAT(int.Parse(dr["doksp_id"].ToString()), conn);
                }
                return ds.Tables[0];
            }
        }
        /// <summary>
        /// Turns a comma-separated list such as "'F', 'G'" into bound parameters prefiks0,
        /// prefiks1… and returns their placeholders joined by commas. A null or empty list still
        /// yields one parameter with an empty value.
        /// </summary>
        private static string ZbudujListeParametrow(PgSqlCommand cmd, string prefiks, string lista)
        {
            List<string> nazwy = new List<string>();
            // Values cannot contain commas. A quoted value with a comma is split into pieces that
            // lack one of the quotes, so those pieces keep their quote characters.
            foreach (string czesc in (lista ?? string.Empty).Split(','))
            {
                string wartosc = czesc.Trim();
                // Only a value wrapped in quotes on both ends is unquoted, and doubled quotes
                // inside it become single ones, so 'O''K' gives O'K.
                if (wartosc.Length >= 2 && wartosc[0] == '\'' && wartosc[wartosc.Length - 1] == '\'')
                {
                    wartosc = wartosc.Substring(1, wartosc.Length - 2).Replace("''", "'");
                }
                // The name comes from the count before the add, so numbering starts at 0 and
                // follows list order.
                string nazwa = prefiks + nazwy.Count;
                cmd.Parameters.AddWithValue(nazwa, wartosc);
                nazwy.Add(":" + nazwa);
            }
            return string.Join(",", nazwy.ToArray());
        }
        /// <summary>
        /// Returns "month|year" for the single month in which the warehouse documents behind a
        /// sales document were issued. Returns "M|M" when they span more than one month, and an
        /// empty string when the document has no linked positions.
        /// </summary>
        private string ZwrocDatyWZdlaVAT(int doksp_id, PgSqlConnection conn)
        {
            string zwrot = string.Empty;
            PgSqlCommand cmd = new PgSqlCommand(
@"select distinct date_trunc('Month', DM.DATA_WYSTAWIENIA) as data from dokument_mag dm, pozycja p 
													where dm.dokmag_id = p.dokmag_id 
													and p.doksp_id =  :dsp", conn);
            cmd.Parameters.AddWithValue("dsp", doksp_id);
            PgSqlDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                string mies = 
                    DateTime.Parse(dr.GetValue(dr.GetOrdinal("data")).ToString()).Date.Month.ToString()
                    + "|" +
                    DateTime.Parse(dr.GetValue(dr.GetOrdinal("data")).ToString()).Date.Year;

                // The first row only sets zwrot. Any later month that differs switches the result
                // to "M|M" and stops reading.
                if (zwrot.IsNotEmpty() && mies != zwrot)
                {
                    zwrot = "M|M";
                    break;
                }
                zwrot = mies;

            }
            dr.Close();
            return zwrot;
        }

        /// <summary>
        /// Returns the discount stored on a sales document, or 0 when the document is missing or
        /// the value is null, since ExecuteScalar gives null for no row and DBNull prints as an
        /// empty string.
        /// </summary>
        public decimal OdczytajSkontoZDokumentu(int doksp_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd_odczytaj_skonto_s = new PgSqlCommand("select skonto from dokument_sp where doksp_id=" + doksp_id, conn);
                object zw = cmd_odczytaj_skonto_s.ExecuteScalar();
                if (zw != null && zw.ToString() != "")
                {
                    return decimal.Parse(zw.ToString());
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Odczyt numeru magazynu z dokumentu mag
        /// </summary>
        public int OdczytajNrMagazynuZDokumentu(int dokmag_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd_odczytaj_magazyn = new PgSqlCommand("select nr_magazynu from dokument_mag where dokmag_id=" + dokmag_id, conn);
                object zw = cmd_odczytaj_magazyn.ExecuteScalar();
                // Same fallback as the discount read: a missing document or a null warehouse
                // number both give 0.
                if (zw != null && zw.ToString() != "")
                {
                    return int.Parse(zw.ToString());
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Sprawdza czy dokument ma ustawionego external_id i jezeli tak, to zwraca numer dokumentu wraz z rodzajem, external_id i data wystawienia
        /// </summary>
        /// <param name="doksp_id"></param>
        /// <returns>array do sprawdzenia jako length Length = 0 oznacza, ze nie ma external</returns>
        public string[] ZwrocNumerDokumentuSpJezeliJestExternalId(int doksp_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataTable temp_ex_id = new DataTable();
                PgSqlDataAdapter da_tmp= new PgSqlDataAdapter(new PgSqlCommand("select dm.external_id, dsp.numer, dsp.rodzaj, dsp.data_wystawienia from dokument_sp dsp, pozycja p, " +
                    "dokument_mag dm where p.doksp_id=dsp.doksp_id and dm.dokmag_id = p.dokmag_id and p.doksp_id = " + doksp_id, conn));
                da_tmp.Fill(temp_ex_id);
                // Only the first joined row is checked. A document with no positions has no
                // Rows[0], and the lookup throws instead of returning an empty array.
                if (string.IsNullOrEmpty(temp_ex_id.Rows[0]["external_id"].ToString()))
                {
                    return new string[0];
                }

                return new string[] { temp_ex_id.Rows[0]["numer"].ToString(), temp_ex_id.Rows[0]["rodzaj"].ToString(),
                    temp_ex_id.Rows[0]["external_id"].ToString(), temp_ex_id.Rows[0]["data_wystawienia"].ToString() };
            }
        }
        /// <summary>
        /// Pobiera numer dokumentu magazynowego wraz z external_id i data wystawienia
        /// </summary>
        /// <param name="dokmag_id"></param>
        public string[] OdczytajNrDokIExternalIdZDokumentu(int dokmag_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataTable temp_ex_id = new DataTable();
                PgSqlCommand cmdd = new PgSqlCommand("select numer, external_id, data_wystawienia from dokument_mag where dokmag_id= :dmid", conn);
                cmdd.Parameters.AddWithValue("dmid", dokmag_id);
                PgSqlDataAdapter da_tmp = new PgSqlDataAdapter(cmdd);
                da_tmp.Fill(temp_ex_id);
                // Rows[0] throws when no warehouse document has this id, and a null external_id
                // comes back as an empty string.
                string nrw = temp_ex_id.Rows[0]["numer"].ToString();
                string ext = temp_ex_id.Rows[0]["external_id"].ToString();
                string dat = temp_ex_id.Rows[0]["data_wystawienia"].ToString();

                return new string[] { nrw, ext, dat };
            }
        }
        /// <summary>
        /// Pobiera docelowo z dokumentu nadrzednego wz/rw/pzk. nie udzwignelo sie po przez pobranie naglowka
        /// </summary>
        /// <param name="dokmag_id"></param>
        public string OdczytajDocelowoZDokumentuWZ(int dokmag_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand cmd_odczytaj_docelowo_s = new PgSqlCommand("select docelowo from dokument_mag where dokmag_id=" + dokmag_id, conn);
                object zw = cmd_odczytaj_docelowo_s.ExecuteScalar();
                // A missing document and a null or empty docelowo both yield "".
                if (zw != null && zw.ToString() != "")
                {
                    return zw.ToString();
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Regular header lookup for a sales document. mag_sp decides whether the query goes
        /// through SkorygujZapytanie.
        /// </summary>
        public DataTable ZaladujNaglowekDokumentu(int dok_id, bool mag_sp)
        {
            return ZaladujNaglowekDokumentu(dok_id, mag_sp, zbiorcza: false);
        }
        /// <summary>
        /// Header lookup in korekta_zbiorcza instead of dokument_sp.
        /// </summary>
        public DataTable ZaladujNaglowekDokumentuZbiorcza(int dok_id)
        {
            return ZaladujNaglowekDokumentu(dok_id, false, zbiorcza: true);
        }
        /// <summary>
        /// Builds the header query, takes the first row, and for kinds containing T or K fills
        /// nr_korygowanej with the number of the document referenced by id_powiazanego.
        /// </summary>
        internal DataTable ZaladujNaglowekDokumentu(int dok_id, bool mag_sp, bool zbiorcza)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // nr_korygowanej starts empty so it can be filled below without changing the table
                // schema.
                string sql_sp = "select d.*, '' as nr_korygowanej from dokument_sp d where doksp_id=" + dok_id;

                if (!zbiorcza)
                {
                    if (mag_sp)
                    {
                        sql_sp = SkorygujZapytanie("W", sql_sp);
                    }
                }
                else
                {
                    // rodzaj is forced to '@', which contains neither T nor K, so collective
                    // corrections never get the linked number lookup.
                    sql_sp = "select d.*, '' as nr_korygowanej, '@' as rodzaj from korekta_zbiorcza d where zbiorcza_id=" + dok_id;
                }
                PgSqlDataAdapter da = new PgSqlDataAdapter(sql_sp, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);

                // Throws when no header row exists for the id.
                DataRow r = ds.Tables[0].Rows[0];
                if (r["rodzaj"].ToString().IndexOfAny(new char[]{'T', 'K'}) != -1)
                {
                    PgSqlCommand c = new PgSqlCommand("select numer from dokument_sp where doksp_id=" + r["id_powiazanego"], conn);
                    r["nr_korygowanej"] = c.ExecuteScalar();
                    // AcceptChanges marks the filled-in number as unchanged, so the row does not
                    // look edited to later users of the table.
                    ds.AcceptChanges();
                }

                return ds.Tables[0];

            }
        }

        /// <summary>
        /// Finds sales documents of rodzaj 'F' and status 'W' by contractor and document number.
        /// The result may be empty or hold several rows.
        /// </summary>
        public DataTable ZaladujNaglowekDokumentuKontrNumer(int kontr_id, string numer_dokumentu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                
                PgSqlCommand cmd_naglowki = new PgSqlCommand(
                     "select * from dokument_sp where rodzaj = 'F' and status = 'W' and kontr_id = :KONTRID and numer = :NUMER", conn);
                cmd_naglowki.Parameters.AddWithValue("NUMER", numer_dokumentu);
                cmd_naglowki.Parameters.AddWithValue("KONTRID", kontr_id);
                
                
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd_naglowki);
                
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }


        }

        /// <summary>
        /// Returns one header linked through positions: with mag_sp, dok_id is a sales document id
        /// and a warehouse header comes back; otherwise dok_id is a warehouse document id and a
        /// sales header comes back.
        /// </summary>
        public DataTable ZaladujNaglowekDokumentuPowiazanego(int dok_id, bool mag_sp)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                
                string sql_sp = "";
                if (mag_sp)
                {
                    // LIMIT 1 without ORDER BY returns an arbitrary one of several linked
                    // documents.
                    sql_sp = "select dm.*, '' as nr_korygowanej from dokument_mag dm, pozycja p where doksp_id=" + dok_id + " and p.dokmag_id=dm.dokmag_id limit 1";
                }
                else
                {
                    sql_sp = "select dsp.*,'' as nr_korygowanej from dokument_sp dsp, pozycja p where dokmag_id=" + dok_id + " and p.doksp_id=dsp.doksp_id limit 1";
                }

                PgSqlDataAdapter da = new PgSqlDataAdapter(sql_sp, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds.Tables[0];

            }
        }

        public DataTable ZaladujPzKDlaKorekty(int dok_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Returns one warehouse document of rodzaj 'B' linked to the sales document, or an
                // empty table.
                PgSqlDataAdapter da = new PgSqlDataAdapter("select dm.* from dokument_mag dm, pozycja p where doksp_id=" + dok_id + " and p.dokmag_id=dm.dokmag_id and dm.rodzaj='B' limit 1", conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds.Tables[0];

            }
        }
        /// <summary>
        /// Returns the warehouse documents linked to a sales document, split by zrodlo into tables
        /// tabPzM ('F') and tabWz ('W').
        /// </summary>
        public DataSet ZwrocDokumentyPzMWz_DlaMM(int doksp_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string sql_sp = "select dm.* from dokument_mag dm, pozycja p where doksp_id=" + doksp_id + " and p.dokmag_id=dm.dokmag_id and zrodlo='F'";

                PgSqlDataAdapter da = new PgSqlDataAdapter(sql_sp, conn);
                DataSet ds = new DataSet();

                // Without DISTINCT, a warehouse document appears once for each of its positions on
                // the sales document.
                da.Fill(ds, "tabPzM");

                sql_sp = "select dm.* from dokument_mag dm, pozycja p where doksp_id=" + doksp_id + " and p.dokmag_id=dm.dokmag_id and zrodlo='W'";

                PgSqlDataAdapter da_w = new PgSqlDataAdapter(sql_sp, conn);
                da_w.Fill(ds, "tabWz");

                return ds;
            }
        }

        /// <summary>
        /// Deletes a prepared correction in one transaction. Returns true after commit, or rolls
        /// back, logs the error under this method's name and returns false.
        /// </summary>
        public bool UsunKorektePrzygot(int doksp_id, int doksp_id_koryg, int uzyt_id, int sposob_podsumowania, int filia_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Everything the internal overload does runs on this connection after the
                // transaction starts, so a failure anywhere rolls the whole deletion back.
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    UsunKorektePrzygot(doksp_id, doksp_id_koryg, uzyt_id, sposob_podsumowania, filia_id, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunKorektePrzygot", "doksp_id=" + doksp_id, ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Removes each position of the correction through SVPozycje.UsunPozycjeKorekty, then the
        /// document through SkasujDokument, then updates the corrected invoice's flag. Any
        /// exception propagates to the caller.
        /// </summary>
        internal void UsunKorektePrzygot(int doksp_id, int doksp_id_koryg, int uzyt_id, int sposob_podsumowania, int filia_id, PgSqlConnection conn)
        {
            PgSqlDataAdapter da = new PgSqlDataAdapter("select poz_id, reg_id from pozycja where doksp_id=" + doksp_id, conn);
            DataSet ds = new DataSet();
            da.Fill(ds);
            SVPozycje poz = new SVPozycje();

            foreach (DataRow r in ds.Tables[0].Rows)
            {
                int reg_id = 0;
                // A null reg_id is passed on as 0.
                if (!r.IsNull("reg_id"))
                {
                    reg_id = int.Parse(r["reg_id"].ToString());
                }
                poz.UsunPozycjeKorekty(
                    doksp_id,
                    int.Parse(r["poz_id"].ToString()),
                    reg_id,
                    uzyt_id,
                    false,
                    sposob_podsumowania,
                    filia_id,
                    conn);
            }

            SkasujDokument(doksp_id, false, true, false, uzyt_id, conn);

            // Jezeli nie ma zadnej wystawionej korekty dla tej faktury, to zdejmij znacznik skorygowany
            if (new PgSqlCommand(@"select 1 from dokument_sp d where id_powiazanego=" + doksp_id_koryg, conn).ExecuteScalar() == null)
            {
                // ANDing with 65534 clears only bit 0 and leaves the other flags intact. For
                // example, znacznik 5 becomes 4.
                new PgSqlCommand("update dokument_sp set znacznik=((znacznik & 65534)) where doksp_id=" + doksp_id_koryg, conn).ExecuteNonQuery();
            }
        }

    }
}
