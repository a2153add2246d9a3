/*
 * Computes per-article sales turnover for one branch over a date range and returns it as delimited
 * strings for display. Four queries run in turn on one connection: invoice positions, invoice
 * correction positions, service positions and service correction positions. All four use the same
 * optional prefix list, contractor list, extra SQL condition and inclusive date range. Each pass
 * groups rows by article, calculation mode and VAT rate, then collapses them into quantity, net,
 * gross and purchase-cost totals. Invoice and service totals are added to a shared per-article
 * dictionary and correction totals are subtracted from it. Finally each article's descriptive
 * columns are read and joined with its totals into one string per article.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
namespace SelroTro.MotoDB
{
    public partial class SVObroty : SVDBManager
    {
        /// <summary>
        /// Both arrays must be non-null, since Length is read on each; an empty array switches its
        /// filter off. dataOd and dataDo are compared by date only, and both ends are inclusive.
        /// Returns one unsorted string per article that has any matching row, shaped
        /// prefiks$indeks$nazwa$rotacja|net|gross|net minus purchase cost|quantity, or an empty
        /// array when nothing matches.
        /// </summary>
        public String[] ZwrocObrotyArtykulPrefiks_DodatkoweWarunki(DateTime dataOd, DateTime dataDo, String[] lista_prefiks, int[] lista_kontrahent, string dodatkoweWarunki)
        {

            // Branch id bound to :fiid in all four queries, so only documents of this branch are
            // counted.
            int oddzial_ID = 1;
            string prefiksy_sql = "";
            // Builds a placeholder list: two prefixes give " and a.prefiks in ( :pref0, :pref1)".
            // The values are bound later by DodajParametryPrefiksow, which must receive the same
            // array so the names pref0 to prefN-1 line up.
            if (lista_prefiks.Length > 0)
            {
                prefiksy_sql = " and a.prefiks in (";
                for (int i = 0; i < lista_prefiks.Length; i++)
                    prefiksy_sql += " :pref" + i.ToString() + ",";
                // Drops the trailing comma the loop leaves; the Length check above guarantees at
                // least one entry, so there is always a comma to remove.
                prefiksy_sql = prefiksy_sql.Remove(prefiksy_sql.Length - 1);
                prefiksy_sql += ")";
            }
            string kontrahent_sql = "";
            // Contractor ids go into the SQL text as literals rather than parameters: {15, 27}
            // becomes " and d.kontr_id in ( 15, 27)". The decimal cast keeps the digits of each
            // int unchanged.
            if (lista_kontrahent.Length > 0)
            {
                kontrahent_sql = " and d.kontr_id in (";
                foreach (int knrs in lista_kontrahent)
                    kontrahent_sql += " " + ((decimal)knrs).ToString() + ",";
                kontrahent_sql = kontrahent_sql.Remove(kontrahent_sql.Length - 1);
                kontrahent_sql += ")";
            }

            // Shared across all four passes: invoice and service totals are added and correction
            // totals subtracted, so an article that appears only in corrections ends with negative
            // figures. Index 3 receives the purchase-cost sums taken from slot 2 of the per-rate
            // arrays.
            Dictionary<int, decimal[]> obroty_ogolem = new Dictionary<int, decimal[]>(); // Artykul -> ilosc, wartosc netto, wartosc brutto, wartosc zakupu

            // The connection is disposed when the using block ends. All readers and the final
            // lookup command share it, which is why each reader is closed before the next command
            // executes.
            using (PgSqlConnection polacz = GetConnectionPostG())
            {
                // These four arrays are scratch holders for the collapse loops; each is reassigned
                // before it is read.
                decimal[] lp = new decimal[] { }; // Sumy - faktury
                decimal[] lz = new decimal[] { }; // Sumy - korekty
                decimal[] lbs = new decimal[] { }; // Sumy - uslugi
                decimal[] lvat = new decimal[] { }; // Sumy - korekty uslug

                decimal oogolemKP = 0;
                decimal oogolemKZ = 0;

                PgSqlCommand cmdf = new PgSqlCommand();
                SVPozycje svdbppoz = new SVPozycje();
                // Invoice positions: document kind F, document status W, position status O. The
                // filter fragments are concatenated in front of the date clause, so
                // dodatkoweWarunki is inserted verbatim and must be empty or a fragment that
                // starts with its own and.
                cmdf = new PgSqlCommand(@"select poz.poz_id, poz.ilosc,  poz.cena, d.kurs, d.skonto,poz.nr_stawki_vat,
											sv.procent_vat,a.rodzaj, d.sposob_przelicz, a.prefiks, poz.srednia_cena_zakupu	,a.art_id
											from dokument_sp d, pozycja poz , s_stawka_vat sv ,artykul a
											where d.doksp_id = poz.doksp_id 
											and poz.nr_stawki_vat = sv.nr_stawki_vat 
											and poz.art_id = a.art_id
											and d.RODZAJ = 'F'
											and d.status = 'W'
											and POZ.STATUS =  'O'
											and d.filia_id = :fiid " + kontrahent_sql + prefiksy_sql + dodatkoweWarunki + @" and date(d.data_wystawienia) >= :dataOd
											   and date(d.data_wystawienia) <= :dataDo ", polacz);

                // Only the date part is bound, and the SQL compares date(d.data_wystawienia), so
                // dataDo covers its whole day.
                cmdf.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmdf.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmdf.Parameters.AddWithValue("fiid", oddzial_ID);
                // Binds the :prefN placeholders from prefiksy_sql; each of the four commands needs
                // this call because each has its own parameter collection.
                DodajParametryPrefiksow(cmdf, lista_prefiks);
                // Artykul -> sposob przeliczenia (netto, brutto) -> vat -> wartosci
                Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>> obroty = new Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>>();

                // Rows are grouped in obroty as article, then mode key, then VAT rate number.
                // Inner arrays hold quantity, value, purchase cost and the VAT percent; the
                // percent comes from the first row for that rate and is never updated.
                PgSqlDataReader rdrf = cmdf.ExecuteReader();

                while (rdrf.Read())
                {
                    int ppoz = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("poz_id")).ToString());

                    int artID = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("art_id")).ToString());

                    char arodz = char.Parse(rdrf.GetValue(rdrf.GetOrdinal("rodzaj")).ToString());

                    // Used below as an int key into wart_kraju. Its character code must equal
                    // (int)SVOBorygTyp.NETTO or (int)SVOBorygTyp.BRUTTO, or the indexer throws
                    // KeyNotFoundException.
                    char arodz_przel = char.Parse(rdrf.GetValue(rdrf.GetOrdinal("sposob_przelicz")).ToString());

                    decimal il = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("ilosc")).ToString());
                    decimal cena = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("cena")).ToString());
                    decimal kusd = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("kurs")).ToString());
                    decimal skonto = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("skonto")).ToString());
                    // Net value in the document's currency conversion: price less the discount
                    // percent, times quantity and rate, rounded once at the end. For example, cena
                    // 10.005, skonto 0, il 3 and kurs 1 give 30.015, which rounds away from zero
                    // to 30.02.
                    decimal wart_bez_vat_nrm = Math.Round(cena * (1 - skonto / 100) * il * kusd, 2, MidpointRounding.AwayFromZero);
                    int nrvat = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("nr_stawki_vat")).ToString());
                    decimal procvat = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("procent_vat")).ToString());
                    // Gross is rounded at every step: unit net price, unit gross, line gross, then
                    // the converted value. With the same input at 23% VAT: 10.005 becomes 10.01,
                    // times 1.23 is 12.3123 which becomes 12.31, times 3 is 36.93, and times kurs
                    // 1 stays 36.93.
                    decimal wart_vat_nrm = Math.Round(Math.Round(Math.Round(Math.Round(cena * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + procvat / 100), 2, MidpointRounding.AwayFromZero) * il, 2, MidpointRounding.AwayFromZero) * kusd, 2, MidpointRounding.AwayFromZero);

                    String prefiks = rdrf["prefiks"].ToString();
                    decimal srednia_cena = 0;
                    decimal netto;
                    netto = wart_bez_vat_nrm;
                    // Documents calculated in mode G carry the gross figure in the value slot,
                    // while other modes keep net. The collapse loop relies on this and reads
                    // BRUTTO buckets as gross.
                    if (arodz_przel == 'G')
                    {
                        netto = wart_vat_nrm;
                    }
                    if (arodz == 'K')
                    {
                        oogolemKP += netto;
                    }
                    if (arodz == 'U')
                    {
                        oogolemKZ += netto;
                    }
                    // For REG-prefixed articles the purchase cost is set to the value just chosen,
                    // so their margin column comes out as zero when that value is net. Other
                    // articles use average purchase price times quantity.
                    if (prefiks == "REG")
                    {
                        srednia_cena = netto;
                    }
                    else
                    {
                        srednia_cena = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("srednia_cena_zakupu")).ToString()) * il;
                    }
                    // Articles of kind U still add their quantity to the totals but contribute
                    // zero value and zero purchase cost.
                    if (arodz == 'U')
                    {
                        netto = 0;
                        srednia_cena = 0;
                    }

                    Dictionary<int, Dictionary<int, decimal[]>> wart_kraju = null;
                    // The first row for an article creates both mode buckets, so the collapse
                    // loops can index NETTO and BRUTTO without checks.
                    if (!obroty.TryGetValue(artID, out wart_kraju))
                    {
                        wart_kraju = new Dictionary<int, Dictionary<int, decimal[]>>();
                        wart_kraju.Add((int)SVOBorygTyp.NETTO, new Dictionary<int, decimal[]>());
                        wart_kraju.Add((int)SVOBorygTyp.BRUTTO, new Dictionary<int, decimal[]>());
                        obroty.Add(artID, wart_kraju);
                    }

                    // Rows with the same article, mode and VAT rate are summed. The first such row
                    // creates the array and stores procvat in slot 3.
                    if (wart_kraju[(int)arodz_przel].ContainsKey(nrvat))
                    {
                        wart_kraju[(int)arodz_przel][nrvat][0] += il;
                        wart_kraju[(int)arodz_przel][nrvat][1] += netto;
                        wart_kraju[(int)arodz_przel][nrvat][2] += srednia_cena;
                    }
                    else
                    {
                        wart_kraju[(int)arodz_przel].Add(nrvat, new decimal[] { il, netto, srednia_cena, procvat });
                    }
                    obroty[artID] = wart_kraju;
                }

                rdrf.Close();
                Dictionary<int, decimal[]> faktury_temp;
                faktury_temp = new Dictionary<int, decimal[]>();
                // Collapses each article's buckets. NETTO buckets give net directly and gross as
                // net × (1 + rate/100), rounded per rate. BRUTTO buckets give gross directly and
                // net as gross / (1 + rate/100). For example, 100.00 in a NETTO bucket at 23% adds
                // 100.00 net and 123.00 gross. Because rounding is per rate, totals can differ by
                // cents from rounding the sum.
                foreach (int artid in obroty.Keys)
                {
                    decimal sum_ilosc, sum_netto, sum_brutto, sum_vat;
                    sum_ilosc = 0;
                    sum_netto = 0;
                    sum_brutto = 0;
                    sum_vat = 0;
                    foreach (int stawka in obroty[artid][(int)(SVOBorygTyp.NETTO)].Keys)
                    {
                        sum_ilosc += obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][0];
                        sum_netto += obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][1];
                        sum_vat += obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][2];
                        sum_brutto += Math.Round(obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][1] * (1 + obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    foreach (int stawka in obroty[artid][(int)(SVOBorygTyp.BRUTTO)].Keys)
                    {
                        sum_ilosc += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][0];
                        sum_brutto += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][1];
                        sum_vat += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][2];
                        sum_netto += Math.Round(obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][1] / (1 + obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    // Order is quantity, net, gross, purchase cost, matching the layout of
                    // obroty_ogolem.
                    lp = new decimal[] { sum_ilosc, sum_netto, sum_brutto, sum_vat };
                    faktury_temp.Add(artid, lp);
                    // TryGetValue reuses lp as its out variable. A missing article is seeded with
                    // zeros before the sums are added.
                    if (!obroty_ogolem.TryGetValue(artid, out lp))
                    {
                        lp = new decimal[] { 0, 0, 0, 0 };
                        obroty_ogolem.Add(artid, lp);
                    }
                    obroty_ogolem[artid][0] += sum_ilosc;
                    obroty_ogolem[artid][1] += sum_netto;
                    obroty_ogolem[artid][2] += sum_brutto;
                    obroty_ogolem[artid][3] += sum_vat;

                }





                // KOREKTA
                obroty = new Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>>();
                // Correction positions: document kind K, position status K. Each row holds the
                // corrected values plus the earlier ones in ilosc_przed and cena_przed. This pass
                // records before minus after and then subtracts the totals from obroty_ogolem.
                Dictionary<int, decimal[]> korekty_temp = new Dictionary<int, decimal[]>();
                PgSqlCommand cmdplus = new PgSqlCommand(@"select poz_id poz_id, poz.koryg_id, poz.ilosc ilosc, poz.cena , d.kurs ,	poz.ilosc_przed, poz.cena_przed,
																	d.skonto,poz.nr_stawki_vat,sv.procent_vat,a.rodzaj, d.sposob_przelicz, poz.wartosc_brutto , a.prefiks, poz.srednia_cena_zakupu, a.art_id
														from dokument_sp d, pozycja poz ,s_stawka_vat sv,artykul a
														where D.DOKSP_ID = POZ.DOKSP_ID 
														and poz.nr_stawki_vat = sv.nr_stawki_vat 
														and poz.art_id = a.art_id
														and d.RODZAJ = 'K'
														and d.status = 'W'
														and poz.status = 'K' 
														and filia_id = :fiid " + kontrahent_sql + prefiksy_sql + dodatkoweWarunki + @" and date(d.data_wystawienia) >= :dataOd
																   and date(d.data_wystawienia) <= :dataDo ", polacz);
                // Same date and branch binding as the invoice query.
                cmdplus.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmdplus.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmdplus.Parameters.AddWithValue("fiid", oddzial_ID);
                DodajParametryPrefiksow(cmdplus, lista_prefiks);
                rdrf = cmdplus.ExecuteReader();
                while (rdrf.Read())
                {
                    int artID = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("art_id")).ToString());

                    char arodz = char.Parse(rdrf.GetValue(rdrf.GetOrdinal("rodzaj")).ToString());

                    char arodz_przel = char.Parse(rdrf.GetValue(rdrf.GetOrdinal("sposob_przelicz")).ToString());

                    int pozid = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("poz_id")).ToString());
                    int korygpozid = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("koryg_id")).ToString());
                    decimal il = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("ilosc")).ToString());
                    decimal cena = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("cena")).ToString());
                    decimal skonto = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("skonto")).ToString());
                    // Read for every row but used only in mode G, as the after-correction gross.
                    decimal wart_brutto = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("wartosc_brutto")).ToString());
                    decimal kursd = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("kurs")).ToString());
                    String prefiks = rdrf["prefiks"].ToString();
                    decimal wart_bez_vat_nrm = Math.Round(cena * (1 - skonto / 100) * il * kursd, 2, MidpointRounding.AwayFromZero);
                    int nrvat = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("nr_stawki_vat")).ToString());
                    decimal procvat = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("procent_vat")).ToString());
                    decimal cenapoz = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("cena_przed")).ToString());
                    decimal ilprzed = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("ilosc_przed")).ToString());
                    // Net value before correction, rounded once. For example, cena_przed 10,
                    // ilosc_przed 4, kurs 1 and skonto 5 give 38.00.
                    decimal wart_bez_vat_przed = Math.Round(cenapoz * ilprzed * kursd * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero);
                    // Gross before correction rounds the converted unit gross price, then
                    // multiplies by quantity with no final rounding. cena_przed 10, skonto 5, 23%
                    // VAT and kurs 1 give 11.685, which becomes 11.69; times 4 gives 46.76.
                    decimal wart_vat_przed = Math.Round(cenapoz * (1 - skonto / 100) * (1 + procvat / 100) * kursd, 2, MidpointRounding.AwayFromZero) * ilprzed;

                    // Positive when the correction lowers the value. In mode G the earlier gross
                    // is compared with the stored wartosc_brutto column rather than a recomputed
                    // after-value.
                    decimal wart_bez_vat = wart_bez_vat_przed - wart_bez_vat_nrm;
                    if (arodz_przel == 'G')
                        wart_bez_vat = wart_vat_przed - wart_brutto;
                    if (arodz == 'K')
                    {
                        oogolemKP -= wart_bez_vat;
                    }
                    if (arodz == 'U')
                    {
                        oogolemKZ -= wart_bez_vat;
                    }
                    decimal srednia_cena = 0;
                    if (prefiks == "REG")
                    {
                        srednia_cena = wart_bez_vat;
                    }
                    else
                    {
                        // Purchase-cost delta uses the units removed: average price times
                        // (ilosc_przed - ilosc). Going from 10 to 8 counts 2 units.
                        srednia_cena = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("srednia_cena_zakupu")).ToString()) * (ilprzed - il);
                    }
                    // As with invoices, U articles keep their quantity delta but have value and
                    // cost zeroed.
                    if (arodz == 'U')
                    {
                        wart_bez_vat = 0;
                        srednia_cena = 0;
                    }
                    Dictionary<int, Dictionary<int, decimal[]>> wart_kraju = null;
                    if (!obroty.TryGetValue(artID, out wart_kraju))
                    {
                        wart_kraju = new Dictionary<int, Dictionary<int, decimal[]>>();
                        wart_kraju.Add((int)SVOBorygTyp.NETTO, new Dictionary<int, decimal[]>());
                        wart_kraju.Add((int)SVOBorygTyp.BRUTTO, new Dictionary<int, decimal[]>());
                        obroty.Add(artID, wart_kraju);
                    }

                    if (wart_kraju[(int)arodz_przel].ContainsKey(nrvat))
                    {
                        // Quantity delta is before minus after, so 10 to 8 records 2, and that 2
                        // is later subtracted from the article's overall quantity.
                        wart_kraju[(int)arodz_przel][nrvat][0] += (ilprzed - il);
                        wart_kraju[(int)arodz_przel][nrvat][1] += wart_bez_vat;
                        wart_kraju[(int)arodz_przel][nrvat][2] += srednia_cena;
                    }
                    else
                    {
                        wart_kraju[(int)arodz_przel].Add(nrvat, new decimal[] { (ilprzed - il), wart_bez_vat, srednia_cena, procvat });
                    }
                    obroty[artID] = wart_kraju;
                }

                rdrf.Close();
                // Same collapse as the invoice pass, but the result is subtracted from
                // obroty_ogolem. An article seen only here is seeded with zeros and ends negative.
                foreach (int artid in obroty.Keys)
                {
                    decimal sum_ilosc, sum_netto, sum_brutto, sum_vat;
                    sum_ilosc = 0;
                    sum_netto = 0;
                    sum_brutto = 0;
                    sum_vat = 0;
                    foreach (int stawka in obroty[artid][(int)(SVOBorygTyp.NETTO)].Keys)
                    {
                        sum_ilosc += obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][0];
                        sum_netto += obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][1];
                        sum_vat += obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][2];
                        sum_brutto += Math.Round(obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][1] * (1 + obroty[artid][(int)(SVOBorygTyp.NETTO)][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    foreach (int stawka in obroty[artid][(int)(SVOBorygTyp.BRUTTO)].Keys)
                    {
                        sum_ilosc += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][0];
                        sum_brutto += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][1];
                        sum_vat += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][2];
                        sum_netto += Math.Round(obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][1] / (1 + obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    lz = new decimal[] { sum_ilosc, sum_netto, sum_brutto, sum_vat };
                    korekty_temp.Add(artid, lz);
                    if (!obroty_ogolem.TryGetValue(artid, out lz))
                    {
                        lz = new decimal[] { 0, 0, 0, 0 };
                        obroty_ogolem.Add(artid, lz);
                    }
                    obroty_ogolem[artid][0] -= sum_ilosc;
                    obroty_ogolem[artid][1] -= sum_netto;
                    obroty_ogolem[artid][2] -= sum_brutto;
                    obroty_ogolem[artid][3] -= sum_vat;

                }


                // USLUGI

                obroty = new Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>>();
                Dictionary<int, decimal[]> uslugi_temp = new Dictionary<int, decimal[]>();
                // Service documents: kind G, position status O. sposob_przelicz is not selected
                // here; every row goes into the BRUTTO bucket with the step-rounded gross from the
                // invoice formula.
                PgSqlCommand cmdusl = new PgSqlCommand(@"select poz.poz_id, poz.ilosc, poz.nr_stawki_vat,sv.procent_vat,a.rodzaj,d.skonto , d.kurs,	poz.cena  , a.prefiks, poz.srednia_cena_zakupu	 , a.art_id
														from dokument_sp d, pozycja poz , s_stawka_vat sv,artykul a
														where  d.doksp_id = poz.doksp_id 
															and poz.nr_stawki_vat = sv.nr_stawki_vat
															and poz.art_id = a.art_id
															and d.RODZAJ = 'G'
															and d.status = 'W'
															and POZ.STATUS =  'O'
															and d.filia_id = :fiid  " + kontrahent_sql + prefiksy_sql + dodatkoweWarunki + @" and date(d.data_wystawienia) >= :dataOd
															   and date(d.data_wystawienia) <= :dataDo ", polacz);
                cmdusl.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmdusl.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmdusl.Parameters.AddWithValue("fiid", oddzial_ID);
                DodajParametryPrefiksow(cmdusl, lista_prefiks);
                rdrf = cmdusl.ExecuteReader();
                while (rdrf.Read())
                {
                    char arodz = char.Parse(rdrf.GetValue(rdrf.GetOrdinal("rodzaj")).ToString());
                    int artID = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("art_id")).ToString());
                    int pozid = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("poz_id")).ToString());
                    decimal ilosc = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("ilosc")).ToString());
                    int nrvat = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("nr_stawki_vat")).ToString());
                    decimal procvat = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("procent_vat")).ToString());
                    decimal cena = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("cena")).ToString());
                    decimal skonto = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("skonto")).ToString());
                    decimal kurs = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("kurs")).ToString());
                    // Same four-step rounding as the invoice gross, so a service and an invoice
                    // line with equal inputs give equal gross.
                    decimal wart_vat_nrm = Math.Round(Math.Round(Math.Round(Math.Round(cena * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + procvat / 100), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
                    String prefiks = rdrf["prefiks"].ToString();
                    decimal srednia_cena = 0;
                    if (arodz == 'K')
                    {
                        oogolemKP += Math.Round(wart_vat_nrm / (1 + procvat / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    if (arodz == 'U')
                    {
                        oogolemKZ += Math.Round(wart_vat_nrm / (1 + procvat / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    // For REG articles the cost is the net derived from gross: 123.00 at 23% gives
                    // 100.00.
                    if (prefiks == "REG")
                    {
                        srednia_cena = Math.Round(wart_vat_nrm / (1 + procvat / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        srednia_cena = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("srednia_cena_zakupu")).ToString()) * ilosc;
                    }
                    // U articles keep their quantity; gross and cost are zeroed before storing.
                    if (arodz == 'U')
                    {
                        wart_vat_nrm = 0;
                        srednia_cena = 0;
                    }

                    Dictionary<int, Dictionary<int, decimal[]>> wart_kraju = null;
                    if (!obroty.TryGetValue(artID, out wart_kraju))
                    {
                        wart_kraju = new Dictionary<int, Dictionary<int, decimal[]>>();
                        wart_kraju.Add((int)SVOBorygTyp.NETTO, new Dictionary<int, decimal[]>());
                        wart_kraju.Add((int)SVOBorygTyp.BRUTTO, new Dictionary<int, decimal[]>());
                        obroty.Add(artID, wart_kraju);
                    }

                    // This pass writes only the BRUTTO bucket, so only the BRUTTO loop is needed
                    // when collapsing it.
                    if (wart_kraju[(int)SVOBorygTyp.BRUTTO].ContainsKey(nrvat))
                    {
                        wart_kraju[(int)SVOBorygTyp.BRUTTO][nrvat][0] += ilosc;
                        wart_kraju[(int)SVOBorygTyp.BRUTTO][nrvat][1] += wart_vat_nrm;
                        wart_kraju[(int)SVOBorygTyp.BRUTTO][nrvat][2] += srednia_cena;
                    }
                    else
                    {
                        wart_kraju[(int)SVOBorygTyp.BRUTTO].Add(nrvat, new decimal[] { ilosc, wart_vat_nrm, srednia_cena, procvat });
                    }
                    obroty[artID] = wart_kraju;
                }

                rdrf.Close();
                // Gross is summed directly and net is derived per rate by dividing by 1 +
                // rate/100; the totals are added to obroty_ogolem.
                foreach (int artid in obroty.Keys)
                {
                    decimal sum_ilosc, sum_netto, sum_brutto, sum_vat;
                    sum_ilosc = 0;
                    sum_netto = 0;
                    sum_brutto = 0;
                    sum_vat = 0;
                    foreach (int stawka in obroty[artid][(int)(SVOBorygTyp.BRUTTO)].Keys)
                    {
                        sum_ilosc += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][0];
                        sum_brutto += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][1];
                        sum_vat += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][2];
                        sum_netto += Math.Round(obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][1] / (1 + obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    lbs = new decimal[] { sum_ilosc, sum_netto, sum_brutto, sum_vat };
                    uslugi_temp.Add(artid, lbs);
                    if (!obroty_ogolem.TryGetValue(artid, out lbs))
                    {
                        lbs = new decimal[] { 0, 0, 0, 0 };
                        obroty_ogolem.Add(artid, lbs);
                    }
                    obroty_ogolem[artid][0] += sum_ilosc;
                    obroty_ogolem[artid][1] += sum_netto;
                    obroty_ogolem[artid][2] += sum_brutto;
                    obroty_ogolem[artid][3] += sum_vat;

                }

                // KOREKTA USLUG

                obroty = new Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>>();
                Dictionary<int, decimal[]> korUslugi = new Dictionary<int, decimal[]>();
                // Service correction positions: kind T, position status K. Both the before and
                // after gross values are recomputed with the step-rounded formula, and their
                // difference is stored in the BRUTTO bucket.
                PgSqlCommand cmduslkk = new PgSqlCommand(@"select poz.poz_id , poz.koryg_id,poz.ilosc ilosc, poz.wartosc_brutto ,d.kurs,d.skonto, poz.nr_stawki_vat,sv.procent_vat,a.rodzaj , poz.cena , a.prefiks, poz.srednia_cena_zakupu	, a.art_id ,
																	poz.cena_przed, poz.ilosc_przed
														from dokument_sp d, pozycja poz , s_stawka_vat sv,artykul a
														where  d.doksp_id = poz.doksp_id 
															and poz.nr_stawki_vat = sv.nr_stawki_vat 
															and poz.art_id = a.art_id
															and d.RODZAJ = 'T'
															and d.status = 'W'
															and poz.status = 'K'
															and filia_id = :fiid   " + kontrahent_sql + prefiksy_sql + dodatkoweWarunki + @" and date(d.data_wystawienia) >= :dataOd
															   and date(d.data_wystawienia) <= :dataDo ", polacz);
                cmduslkk.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmduslkk.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmduslkk.Parameters.AddWithValue("fiid", oddzial_ID);
                DodajParametryPrefiksow(cmduslkk, lista_prefiks);
                rdrf = cmduslkk.ExecuteReader();
                while (rdrf.Read())
                {
                    char arodz = char.Parse(rdrf.GetValue(rdrf.GetOrdinal("rodzaj")).ToString());
                    int artID = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("art_id")).ToString());
                    int pozid = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("poz_id")).ToString());
                    int korpozid = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("koryg_id")).ToString());
                    decimal ilosc = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("ilosc")).ToString());
                    decimal cena = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("cena")).ToString());
                    decimal skonto = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("skonto")).ToString());
                    decimal kurs = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("kurs")).ToString());
                    int nrvat = int.Parse(rdrf.GetValue(rdrf.GetOrdinal("nr_stawki_vat")).ToString());
                    decimal procvat = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("procent_vat")).ToString());
                    String prefiks = rdrf["prefiks"].ToString();
                    decimal cenaprzed = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("cena_przed")).ToString());
                    decimal iloscprzed = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("ilosc_przed")).ToString());
                    String pref = rdrf["prefiks"].ToString();
                    decimal wart_vat_nrm = Math.Round(Math.Round(Math.Round(Math.Round(cena * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + procvat / 100), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
                    // Runs cena_przed and ilosc_przed through the same four roundings as the
                    // after-value, so a correction that changes nothing yields exactly zero.
                    decimal wart_vat_przed = Math.Round(Math.Round(Math.Round(Math.Round(cenaprzed * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + procvat / 100), 2, MidpointRounding.AwayFromZero) * iloscprzed, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
                    decimal wart = 0;
                    // Positive when the correction lowers the gross: a before-value of 46.76 and
                    // an after-value of 36.93 give 9.83.
                    decimal wart_korekty = wart_vat_przed - wart_vat_nrm;
                    if (arodz == 'K')
                    {
                        oogolemKP -= Math.Round(wart_korekty / (1 + procvat / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    if (arodz == 'U')
                    {
                        oogolemKZ -= Math.Round(wart_korekty / (1 + procvat / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    // For REG articles the cost is the correction's net derived from the gross
                    // difference. Other articles use average price times the units removed.
                    if (pref == "REG")
                    {
                        wart = Math.Round(wart_korekty / (1 + procvat / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        wart = decimal.Parse(rdrf.GetValue(rdrf.GetOrdinal("srednia_cena_zakupu")).ToString()) * (iloscprzed - ilosc);
                    }
                    // U articles keep the quantity delta, but their gross difference and cost are
                    // zeroed.
                    if (arodz == 'U')
                    {
                        wart_korekty = 0;
                        wart = 0;
                    }
                    Dictionary<int, Dictionary<int, decimal[]>> wart_kraju = null;
                    if (!obroty.TryGetValue(artID, out wart_kraju))
                    {
                        wart_kraju = new Dictionary<int, Dictionary<int, decimal[]>>();
                        wart_kraju.Add((int)SVOBorygTyp.NETTO, new Dictionary<int, decimal[]>());
                        wart_kraju.Add((int)SVOBorygTyp.BRUTTO, new Dictionary<int, decimal[]>());
                        obroty.Add(artID, wart_kraju);
                    }

                    if (wart_kraju[(int)SVOBorygTyp.BRUTTO].ContainsKey(nrvat))
                    {
                        // Quantity delta is before minus after, matching the invoice correction
                        // pass.
                        wart_kraju[(int)SVOBorygTyp.BRUTTO][nrvat][0] += (iloscprzed - ilosc);
                        wart_kraju[(int)SVOBorygTyp.BRUTTO][nrvat][1] += wart_korekty;
                        wart_kraju[(int)SVOBorygTyp.BRUTTO][nrvat][2] += wart;
                    }
                    else
                    {
                        wart_kraju[(int)SVOBorygTyp.BRUTTO].Add(nrvat, new decimal[] { (iloscprzed - ilosc), wart_korekty, wart, procvat });
                    }
                    obroty[artID] = wart_kraju;
                }

                rdrf.Close();
                Dictionary<int, decimal[]> korektyusluga_temp;
                korektyusluga_temp = new Dictionary<int, decimal[]>();
                // Collapsed like the service pass, then subtracted from obroty_ogolem.
                foreach (int artid in obroty.Keys)
                {
                    decimal sum_ilosc, sum_netto, sum_brutto, sum_vat;
                    sum_ilosc = 0;
                    sum_netto = 0;
                    sum_brutto = 0;
                    sum_vat = 0;
                    foreach (int stawka in obroty[artid][(int)(SVOBorygTyp.BRUTTO)].Keys)
                    {
                        sum_ilosc += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][0];
                        sum_brutto += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][1];
                        sum_vat += obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][2];
                        sum_netto += Math.Round(obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][1] / (1 + obroty[artid][(int)(SVOBorygTyp.BRUTTO)][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    }
                    lvat = new decimal[] { sum_ilosc, sum_netto, sum_brutto, sum_vat };
                    korektyusluga_temp.Add(artid, lvat);
                    if (!obroty_ogolem.TryGetValue(artid, out lvat))
                    {
                        lvat = new decimal[] { 0, 0, 0, 0 };
                        obroty_ogolem.Add(artid, lvat);
                    }
                    obroty_ogolem[artid][0] -= sum_ilosc;
                    obroty_ogolem[artid][1] -= sum_netto;
                    obroty_ogolem[artid][2] -= sum_brutto;
                    obroty_ogolem[artid][3] -= sum_vat;

                }

                // One lookup command is prepared and reused for every article; only the aid value
                // changes between executions.
                PgSqlCommand pozycje = new PgSqlCommand(@"select prefiks,indeks,nazwa, rotacja from artykul  where art_id = :aid", polacz);
                pozycje.Parameters.Add("aid", PgSqlType.Int);

                List<String> zwracanaLista = new List<String>();
                foreach (KeyValuePair<int, decimal[]> para in obroty_ogolem)
                {
                    String ar_prefiks_indeks_nazwa_rota = "";
                    (pozycje.Parameters["aid"]).Value = para.Key;

                    // Each reader is closed before the next ExecuteReader on the shared
                    // connection.
                    var rdrfl = pozycje.ExecuteReader();
                    rdrfl.Read();

                    // Descriptive columns joined with $ in the order prefiks, indeks, nazwa,
                    // rotacja.
                    ar_prefiks_indeks_nazwa_rota = rdrfl[0]?.ToString() + "$" + rdrfl[1]?.ToString() + "$" + rdrfl[2]?.ToString() + "$" + rdrfl[3]?.ToString();

                    rdrfl.Close();
                    // Appends net, gross, net minus purchase cost and quantity, separated by |.
                    // Net 100.00, gross 123.00, cost 80.00 and quantity 5 yield the fields 100.00,
                    // 123.00, 20.00 and 5 in that order, formatted by decimal.ToString.
                    string doWyswietlenia = ar_prefiks_indeks_nazwa_rota + "|" + para.Value[1].ToString() + "|" + para.Value[2].ToString() + "|" + (para.Value[1] - para.Value[3]).ToString() + "|" + para.Value[0].ToString();
                    zwracanaLista.Add(doWyswietlenia);
                }
                return zwracanaLista.ToArray();
            }
        }

        /// <summary>
        /// Adds one parameter per prefix, named pref0, pref1 and so on in array order, matching the
        /// placeholders built in the main method. Null entries are bound as an empty string, and an
        /// empty array adds nothing.
        /// </summary>
        private static void DodajParametryPrefiksow(PgSqlCommand cmd, String[] lista_prefiks)
        {
            for (int i = 0; i < lista_prefiks.Length; i++)
                cmd.Parameters.AddWithValue("pref" + i.ToString(), lista_prefiks[i] ?? "");
        }
    }
}
