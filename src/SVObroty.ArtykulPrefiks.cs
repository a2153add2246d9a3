/*
 * Computes per-article turnover over a date range from four kinds of sale documents and returns
 * one pipe-separated string per article. ZwrocObrotyArtykulPrefiks first builds SQL filter
 * fragments for article prefixes and contractors. It then runs four queries on one connection:
 * documents of kind 'F' and 'G' add to the totals, and their corrections of kind 'K' and 'T'
 * subtract from them. Each pass groups lines by article, pricing mode and VAT rate number, then
 * folds each article into a shared running total of quantity, net, gross and a cost figure.
 * RozbierzListePrefiksow parses a quoted prefix list, and DodajPrefiksy binds the :preN
 * placeholders that the prefix filter leaves in every query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
    public partial class SVObroty : SVDBManager
    {
        /// <summary>
        /// Returns one string per article seen in any pass, in the form
        /// prefiks$indeks$nazwa$rotacja|net|gross|net minus cost|quantity. dataOd and dataDo bound
        /// an inclusive range on the date part of d.data_wystawienia. A non-empty lista_prefiks or
        /// lista_kontrahent narrows the documents; filie widens a contractor to every contractor
        /// that shares its fiks. When waluta is true, each document's kurs is replaced by 1.
        /// </summary>
        public string[] ZwrocObrotyArtykulPrefiks(DateTime dataOd, DateTime dataDo, string[] lista_prefiks, Int32[] lista_kontrahent, bool filie, bool waluta)
        {

            // warPre stays empty when lista_prefiks has no elements, so in that case no prefix
            // filter is applied.
            string warPre = "";
            List<string> prefiksy = new List<string>();
            if(lista_prefiks.Length > 0)
            {
                // If the first element has no apostrophe, the array is taken as plain prefixes. If
                // it has one, only that first element is read and parsed as a quoted list, and any
                // further elements are ignored.
                if(!lista_prefiks[0].Contains("'"))
                {
                    prefiksy.AddRange(lista_prefiks);
                }
                else
                {
                    // For example "'AB','C''D'" yields the two prefixes AB and C'D.
                    prefiksy = RozbierzListePrefiksow(lista_prefiks[0]);
                }

                // Each prefix gets its own named placeholder, bound later by DodajPrefiksy. For
                // two prefixes the loop builds " and a.prefiks in ( :pre0, :pre1,"; the trailing
                // comma is then removed and the closing parenthesis added.
                if (prefiksy.Count > 0)
                {
                    warPre = " and a.prefiks in (";
                    for (int i = 0; i < prefiksy.Count; i++)
                    {
                        warPre += " :pre" + i + ",";
                    }

                    warPre = warPre.Remove(warPre.Length - 1);
                    warPre += ")";
                }
                else
                {
                    warPre = " and false";
                }

            }

            string warKont = "";
            if(lista_kontrahent.Length > 0 )
            {
                // Without filie, every id is written into the SQL text as a number, so {5, 12}
                // gives " and d.kontr_id in ( 5, 12)".
                if(!filie)
                {
                    warKont = " and d.kontr_id in (";
                    foreach(Int32 kontrKod in lista_kontrahent)
                    {    
                        warKont += " " + ((decimal)kontrKod).ToString() + ",";
                    }
                    warKont = warKont.Remove(warKont.Length - 1);
                    warKont += ")";
                }
                else
                {
                    // With filie, only the first id is used. The subquery matches every contractor
                    // whose fiks equals that contractor's fiks, and the remaining ids are ignored.
                    warKont = string.Format(" and d.kontr_id in (SELECT kontr_id from kontrahent where " +
                        "fiks = (select fiks from kontrahent where kontr_id = {0})) ",lista_kontrahent[0]);
                }
                
            }

            
            string warMag =string.Empty;

            Dictionary<Int32, Decimal[]> tmpColl = new Dictionary<Int32, Decimal[]>();
            using (PgSqlConnection con = GetConnectionPostG())
            {
                decimal[] row ={ 0, 0, 0, 0 };
                decimal[] rowF ={ 0, 0, 0, 0 };
                decimal[] rowK ={ 0, 0, 0, 0 };
                decimal[] rowT ={ 0, 0, 0, 0 };
                decimal kwotaWartSpr, kwotaWartZak;
                kwotaWartSpr = kwotaWartZak = 0;
                PgSqlCommand cmFaktura = new PgSqlCommand();
                SVPozycje pozycja = new SVPozycje();

                // Invoice lines: document kind 'F', document status 'W', line status 'O'. The same
                // contractor and prefix fragments go into all four queries, so every pass sees the
                // same articles and contractors.
                PgSqlCommand cmf = new PgSqlCommand("select poz.poz_id, poz.ilosc,  poz.cena, d.kurs, d.skonto,poz.nr_stawki_vat,\r\n" +
											"sv.procent_vat,a.rodzaj, d.sposob_przelicz, a.prefiks, poz.srednia_cena_zakupu	,a.art_id\r\n" +
											"from dokument_sp d, pozycja poz , s_stawka_vat sv ,artykul a\r\n" +
											"where d.doksp_id = poz.doksp_id \r\n" +
											"and poz.nr_stawki_vat = sv.nr_stawki_vat \r\n" +
											"and poz.art_id = a.art_id\r\n" +
											"and d.RODZAJ = 'F'\r\n" +
											"and d.status = 'W'\r\n" +
											"and POZ.STATUS =  'O' " + warKont + warPre + warMag + " and date(d.data_wystawienia) >= :dataOd\r\n" +
											"    			   and date(d.data_wystawienia) <= :dataDo ", con);
                // Only the date part is bound and compared with date(), so each end of the range
                // includes its whole day.
                cmf.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmf.Parameters.AddWithValue("dataDo", dataDo.Date);
                // Each command has its own parameter collection, so the prefix placeholders are
                // bound again for every query.
                DodajPrefiksy(cmf, prefiksy);
                PgSqlDataReader reader;

                // listObrot maps art_id to two buckets keyed by (int)'F' and (int)'G'. Each bucket
                // maps nr_stawki_vat to {quantity, value, cost figure, VAT percent}. The map is
                // replaced with an empty one before each later pass.
                Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>> listObrot = new Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>>();
                reader = cmf.ExecuteReader();
                while(reader.Read())
                {
                    // Every column is read through ToString and parsed again using the current
                    // culture. A NULL comes back as DBNull, whose string is empty, so Parse throws
                    // FormatException.
                    int poz_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("poz_id")).ToString());
                    int art_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("art_id")).ToString());
                    char rodzaj = char.Parse(reader.GetValue(reader.GetOrdinal("rodzaj")).ToString());
                    char sposob_przelicz = char.Parse(reader.GetValue(reader.GetOrdinal("sposob_przelicz")).ToString());
                    decimal ilosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString());
                    decimal cena = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena")).ToString());
                    decimal kurs = decimal.Parse(reader.GetValue(reader.GetOrdinal("kurs")).ToString());
                    decimal skon = decimal.Parse(reader.GetValue(reader.GetOrdinal("skonto")).ToString());
                    	// With waluta set, amounts stay in the document's own currency instead of
                    	// being multiplied by kurs.
                    	kurs = waluta?1:kurs;
                    // Net value after the discount, rounded once to cents with halves away from
                    // zero. For cena 10.00, skonto 5, ilosc 3 and kurs 1 this gives 10 × 0.95 × 3
                    // = 28.50.
                    decimal wartNet = Math.Round((cena) * (1 - (skon/100)) * ilosc * kurs,2,MidpointRounding.AwayFromZero);


                    int nr_stawki_vat = Int32.Parse(reader.GetValue(reader.GetOrdinal("nr_stawki_vat")).ToString());
                    decimal procent_vat = decimal.Parse(reader.GetValue(reader.GetOrdinal("procent_vat")).ToString());
                    // Gross value, rounded at every step: discounted unit price, then with VAT,
                    // then times quantity, then times kurs. For the same line at 23% VAT: 9.50,
                    // then 11.685 rounds to 11.69, then 35.07, then 35.07.
                    var taxedCena = Math.Round(Math.Round(Math.Round(Math.Round(cena * (1 - (skon / 100)), 2, MidpointRounding.AwayFromZero) * (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
		                var prefix = reader["prefiks"].ToString();

                    decimal wartBrutto = Decimal.Zero;


                    decimal tmpVal = wartNet;
                    // In pricing mode 'G' the line value is the gross figure; in any other mode it
                    // is the net figure. The bucket the line lands in below records which kind of
                    // value it holds.
                    if(sposob_przelicz == 'G')
                    {
                        tmpVal = taxedCena;
                    }

                    if (rodzaj == 'K')
                    {
                        kwotaWartSpr += tmpVal;
                    }
                    if (rodzaj == 'U')
                    {
                        kwotaWartZak += tmpVal;
                    }

                    // Cost figure: for prefiks REG it is the line value itself, otherwise
                    // srednia_cena_zakupu times quantity. For rodzaj 'U' the check below overrides
                    // both with the line value.
                    if (prefix == "REG")
                    {
                        wartBrutto = tmpVal;
                    }
                    else
                    {
                        wartBrutto =  Decimal.Parse(reader.GetValue(reader.GetOrdinal("srednia_cena_zakupu")).ToString()) * ilosc;
                    }

                    if (rodzaj == 'U')
                    {
                        wartBrutto = tmpVal;
                    }


                    Dictionary<int, Dictionary<int, decimal[]>> poszczegolneArtykulu = null;
                    if(!listObrot.TryGetValue(art_id, out poszczegolneArtykulu))
                    {
                        poszczegolneArtykulu = new Dictionary<int, Dictionary<int, decimal[]>>();
                        // A new article gets both buckets up front, so the summing loop can read
                        // 'F' and 'G' without checks. Indexing by sposob_przelicz still throws
                        // KeyNotFoundException for any mode other than 'F' or 'G'.
                        poszczegolneArtykulu.Add((int)'F', new Dictionary<int, decimal[]>());
                        poszczegolneArtykulu.Add((int)'G', new Dictionary<int, decimal[]>());
                        listObrot.Add(art_id, poszczegolneArtykulu);
                    }
                    // Lines with the same article, mode and VAT rate number are summed. The VAT
                    // percent slot keeps the value from the first line of the group.
                    if(poszczegolneArtykulu[(int)sposob_przelicz].ContainsKey(nr_stawki_vat))
                    {
                        poszczegolneArtykulu[(int)sposob_przelicz][nr_stawki_vat][0] += ilosc;
                        poszczegolneArtykulu[(int)sposob_przelicz][nr_stawki_vat][1] += tmpVal;
                        poszczegolneArtykulu[(int)sposob_przelicz][nr_stawki_vat][2] += wartBrutto;
                    }
                    else
                    {
                        poszczegolneArtykulu[(int)sposob_przelicz].Add(nr_stawki_vat, new decimal[] { ilosc, tmpVal, wartBrutto, procent_vat });
                    }
                    listObrot[art_id] = poszczegolneArtykulu;
                }
                // The reader is closed before the next command runs, so only one reader is open on
                // con at a time.
                reader.Close();
                // tmpColl1 is the running per-article total across all four passes. Slot 0 is
                // quantity, 1 net, 2 gross and 3 the cost figure. Kind 'F' and kind 'G' documents
                // add to it; both correction passes subtract.
                Dictionary<Int32, Decimal[]> tmpColl1 = new Dictionary<Int32, Decimal[]>();       

                // Folds each article's groups into quantity, net, gross and cost. 'F' groups hold
                // net, so gross is net × (1 + VAT/100), rounded once per group. 'G' groups hold
                // gross, so net is gross divided back. An 'F' group with net 28.50 at 23% gives
                // 35.055, rounded to 35.06, which can differ from a sum of per-line gross values.
                foreach(int art in listObrot.Keys)
                {
                    decimal ilosc = 0;
                    decimal wartAsg = 0;
                    decimal wartNet = 0;
                    decimal wartWrtAsg = 0;

                   
                    foreach (int stawkaVat in listObrot[art][(int)'F'].Keys)
                    {
                        ilosc += listObrot[art][(int)'F'][stawkaVat][0];
                        wartNet += listObrot[art][(int)'F'][stawkaVat][1];
                        wartWrtAsg += listObrot[art][(int)'F'][stawkaVat][2];
                        wartAsg += Math.Round(listObrot[art][(int)'F'][stawkaVat][1] * (1 + (listObrot[art][(int)'F'][stawkaVat][3] / 100)), 2, MidpointRounding.AwayFromZero);
                    }
                    foreach (int stawkaVat in listObrot[art][(int)'G'].Keys)
                    {
                        ilosc += listObrot[art][(int)'G'][stawkaVat][0];
                        wartAsg += listObrot[art][(int)'G'][stawkaVat][1];
                        wartWrtAsg += listObrot[art][(int)'G'][stawkaVat][2];
                        wartNet += Math.Round(listObrot[art][(int)'G'][stawkaVat][1] / (1 + (listObrot[art][(int)'G'][stawkaVat][3] / 100)), 2, MidpointRounding.AwayFromZero);
                    }
                    row = new decimal[] { ilosc, wartNet, wartAsg, wartWrtAsg };
                    tmpColl.Add(art, row);

                    if(!tmpColl1.TryGetValue(art,out row))
                    {
                        row = new decimal[]{ 0,0,0,0 };
                        tmpColl1.Add(art, row);
                    }
                    tmpColl1[art][0] += ilosc;
                    tmpColl1[art][1] += wartNet;
                    tmpColl1[art][2] += wartAsg;
                    tmpColl1[art][3] += wartWrtAsg;
                }

                
            



                // Correction lines: document kind 'K', line status 'K'. Each row carries the line
                // after correction (ilosc, cena) and before it (ilosc_przed, cena_przed).
                listObrot = new Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>>();
                PgSqlCommand cmKorekta = new PgSqlCommand("select poz_id poz_id, poz.koryg_id, poz.ilosc ilosc, poz.cena , d.kurs ,	poz.ilosc_przed, poz.cena_przed,\r\n"+
										"d.skonto,poz.nr_stawki_vat,sv.procent_vat,a.rodzaj, d.sposob_przelicz, poz.wartosc_brutto , a.prefiks, poz.srednia_cena_zakupu, a.art_id\r\n"+
										"from dokument_sp d, pozycja poz ,s_stawka_vat sv,artykul a\r\n"+
										"where D.DOKSP_ID = POZ.DOKSP_ID \r\n"+
										"and poz.nr_stawki_vat = sv.nr_stawki_vat \r\n"+
										"and poz.art_id = a.art_id\r\n"+
										"and d.RODZAJ = 'K'\r\n"+
										"and d.status = 'W'\r\n"+
										"and poz.status = 'K' "+warKont+warPre+warMag+" and date(d.data_wystawienia) >= :dataOd\r\n"+
										"   			   and date(d.data_wystawienia) <= :dataDo ", con);
                cmKorekta.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmKorekta.Parameters.AddWithValue("dataDo", dataDo.Date);
                DodajPrefiksy(cmKorekta, prefiksy);
                
                reader = cmKorekta.ExecuteReader();
                while(reader.Read()) {
                    int art_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("art_id")).ToString());
                    char rodzaj = char.Parse(reader.GetValue(reader.GetOrdinal("rodzaj")).ToString());
                    char sposob_przelicz = char.Parse(reader.GetValue(reader.GetOrdinal("sposob_przelicz")).ToString());
                    int poz_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("poz_id")).ToString());
                    int koryg_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("koryg_id")).ToString());
                    decimal ilosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString());
                    decimal cena = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena")).ToString());
                    decimal skon = decimal.Parse(reader.GetValue(reader.GetOrdinal("skonto")).ToString());
                    decimal kurs = decimal.Parse(reader.GetValue(reader.GetOrdinal("kurs")).ToString());
                    	kurs = waluta?1:kurs;
                    // wartosc_brutto is the stored gross after correction. It is used only in
                    // pricing mode 'G'.
                    decimal wartBruttoPoz = decimal.Parse(reader.GetValue(reader.GetOrdinal("wartosc_brutto")).ToString());
                    var prefix2 = reader["prefiks"].ToString();
                    decimal wartNetPo = Math.Round(cena * (1 - (skon / 100)) * ilosc * kurs, 2, MidpointRounding.AwayFromZero);

                    int nr_stawki_vat = Int32.Parse(reader.GetValue(reader.GetOrdinal("nr_stawki_vat")).ToString());
                    decimal procent_vat = decimal.Parse(reader.GetValue(reader.GetOrdinal("procent_vat")).ToString());
                    decimal cenaPrzed = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena_przed")).ToString());
                    decimal iloscPrzed = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc_przed")).ToString());

                    // Net before correction. For example, cena_przed 10, ilosc_przed 5, no
                    // discount and kurs 1 give 50.00. With cena 10 and ilosc 3 after, wartNetPo is
                    // 30.00 and the difference is 20.00.
                    decimal wartNet = Math.Round(cenaPrzed *iloscPrzed * kurs * (1 - (skon / 100)),2,MidpointRounding.AwayFromZero);
                    // Gross before correction is rounded per unit and then multiplied by
                    // ilosc_przed with no final rounding. This differs from the step-by-step
                    // taxedCena chain used in the other passes.
                    var taxedCalosciowo = Math.Round(cenaPrzed * (1 - (skon / 100)) * (1 + (procent_vat / 100)) * kurs, 2, MidpointRounding.AwayFromZero) * iloscPrzed;

                    // The change is before minus after, so a reduction is positive and lowers the
                    // totals when subtracted later.
                    decimal odPrzekNet = wartNet - wartNetPo;

                    // In mode 'G' the change is measured in gross terms: gross before minus the
                    // stored gross after.
                    if(sposob_przelicz=='G')
                    {
                        odPrzekNet = taxedCalosciowo - wartBruttoPoz;
                    }
                    if (rodzaj == 'K')
                    {
                        kwotaWartSpr -= odPrzekNet;
                    }
                    if (rodzaj == 'U')
                    {
                        kwotaWartZak -= odPrzekNet;
                    }
                    decimal wartBrutto = 0;
                    // Cost figure for the change: REG uses the value change, other prefixes use
                    // the average purchase price times the quantity removed. Rodzaj 'U' again
                    // overrides both with the value change.
                    if(prefix2 == "REG")
                    {
                        wartBrutto = odPrzekNet;
                    }
                    else
                    {
                        wartBrutto =  Decimal.Parse(reader.GetValue(reader.GetOrdinal("srednia_cena_zakupu")).ToString()) * (iloscPrzed-ilosc);
                    }

                    if (rodzaj == 'U')
                    {
                        wartBrutto = odPrzekNet;
                    }

                    Dictionary<int, Dictionary<int, decimal[]>> poszczegolneArtykulu = null;
                    if(!listObrot.TryGetValue(art_id, out poszczegolneArtykulu))
                    {
                        poszczegolneArtykulu = new Dictionary<int, Dictionary<int, decimal[]>>();
                        poszczegolneArtykulu.Add((int)'F', new Dictionary<int, decimal[]>());
                        poszczegolneArtykulu.Add((int)'G', new Dictionary<int, decimal[]>());
                        listObrot.Add(art_id, poszczegolneArtykulu);
                    }
                    if (poszczegolneArtykulu[(int)sposob_przelicz].ContainsKey(nr_stawki_vat))
                    {
                        // The quantity change is stored as before minus after, so a line cut from
                        // 5 to 3 contributes 2.
                        poszczegolneArtykulu[(int)sposob_przelicz][nr_stawki_vat][0] += iloscPrzed - ilosc;
                        poszczegolneArtykulu[(int)sposob_przelicz][nr_stawki_vat][1] += odPrzekNet;
                        poszczegolneArtykulu[(int)sposob_przelicz][nr_stawki_vat][2] += wartBrutto;
                    }
                    else
                    {
                        poszczegolneArtykulu[(int)sposob_przelicz].Add(nr_stawki_vat, new decimal[] { iloscPrzed - ilosc, odPrzekNet, wartBrutto, procent_vat });

                        
                    }

                    listObrot[art_id] = poszczegolneArtykulu;
                }
                reader.Close();
                Dictionary<Int32, Decimal[]> tmpCollKorekta = new Dictionary<Int32, Decimal[]>();

                // Here the names are swapped compared with the invoice pass: wartAsg collects net
                // (taken directly for 'F', divided back for 'G') and wartNet collects gross. rowF
                // and the subtractions below therefore still put net in slot 1 and gross in slot
                // 2.
                foreach (int art in listObrot.Keys)
                {
                    decimal ilosc = 0;
                    decimal wartAsg = 0;
                    decimal wartNet = 0;
                    decimal wartWrtAsg = 0;


                    foreach (int stawkaVat in listObrot[art][(int)'F'].Keys)
                    {
                        ilosc += listObrot[art][(int)'F'][stawkaVat][0];
                        wartAsg += listObrot[art][(int)'F'][stawkaVat][1];
                        wartWrtAsg += listObrot[art][(int)'F'][stawkaVat][2];
                        wartNet += Math.Round(listObrot[art][(int)'F'][stawkaVat][1] * (1 + (listObrot[art][(int)'F'][stawkaVat][3] / 100)), 2, MidpointRounding.AwayFromZero);
                        
                    }
                    foreach (int stawkaVat in listObrot[art][(int)'G'].Keys)
                    {
                        ilosc += listObrot[art][(int)'G'][stawkaVat][0];
                        wartNet += listObrot[art][(int)'G'][stawkaVat][1];
                        wartWrtAsg += listObrot[art][(int)'G'][stawkaVat][2];
                        wartAsg += Math.Round(listObrot[art][(int)'G'][stawkaVat][1] / (1 + (listObrot[art][(int)'G'][stawkaVat][3] / 100)), 2, MidpointRounding.AwayFromZero);
                        
                    }
                    rowF = new decimal[] { ilosc, wartAsg, wartNet, wartWrtAsg };
                    tmpCollKorekta.Add(art, rowF);

                    if (!tmpColl1.TryGetValue(art, out rowF))
                    {
                        rowF = new decimal[] { 0, 0, 0, 0 };
                        tmpColl1.Add(art, rowF);
                    }
                    // Subtracting the before-minus-after change: an invoice for 3 units later
                    // reduced to 2 leaves 3 − 1 = 2 in the quantity slot.
                    tmpColl1[art][0] -= ilosc;
                    tmpColl1[art][1] -= wartAsg;
                    tmpColl1[art][2] -= wartNet;
                    tmpColl1[art][3] -= wartWrtAsg;

                }

                listObrot = new Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>>();
                Dictionary<int, decimal[]> tmpCollDictionary = new Dictionary<int, decimal[]>();
                // Lines of kind 'G' documents with line status 'O'. This query does not read
                // sposob_przelicz, so every line is valued gross and filed under the 'G' bucket.
                PgSqlCommand cmPrzyjecie = new PgSqlCommand("select poz.poz_id, poz.ilosc, poz.nr_stawki_vat,sv.procent_vat,a.rodzaj,d.skonto , d.kurs,	poz.cena  , a.prefiks, poz.srednia_cena_zakupu	 , a.art_id\r\n"+
										"from dokument_sp d, pozycja poz , s_stawka_vat sv,artykul a\r\n"+
										"where  d.doksp_id = poz.doksp_id \r\n"+
										"and poz.nr_stawki_vat = sv.nr_stawki_vat\r\n"+
										"and poz.art_id = a.art_id\r\n"+
										"and d.RODZAJ = 'G'\r\n"+
										"and d.status = 'W'\r\n"+
										"and POZ.STATUS =  'O' " + warKont + warPre + warMag + " and date(d.data_wystawienia) >= :dataOd\r\n" +
										"   			   and date(d.data_wystawienia) <= :dataDo ", con);
                cmPrzyjecie.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmPrzyjecie.Parameters.AddWithValue("dataDo", dataDo.Date);
                DodajPrefiksy(cmPrzyjecie, prefiksy);
                reader = cmPrzyjecie.ExecuteReader();
                while (reader.Read())
                {
                    char rodzaj = char.Parse(reader.GetValue(reader.GetOrdinal("rodzaj")).ToString());
                    int art_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("art_id")).ToString());
                    int poz_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("poz_id")).ToString());
                    decimal ilosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString());

                    int nr_stawki_vat = Int32.Parse(reader.GetValue(reader.GetOrdinal("nr_stawki_vat")).ToString());
                    decimal procent_vat = decimal.Parse(reader.GetValue(reader.GetOrdinal("procent_vat")).ToString());
                    decimal cena = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena")).ToString());
                    decimal skon = decimal.Parse(reader.GetValue(reader.GetOrdinal("skonto")).ToString());
                    decimal kurs = decimal.Parse(reader.GetValue(reader.GetOrdinal("kurs")).ToString());
                    	kurs = waluta?1:kurs;
                    // Same four-step gross rounding as on invoice lines.
                    var taxedCena = Math.Round(Math.Round(Math.Round(Math.Round(cena * (1 - (skon / 100)), 2, MidpointRounding.AwayFromZero) * (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
		                var prefix = reader["prefiks"].ToString();

                    decimal wartBrutto = 0;

                    // The net used here is the gross line value divided by (1 + VAT/100), rounded
                    // to cents.
                    if (rodzaj == 'K')
                    {
                        kwotaWartSpr += Math.Round(taxedCena / (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero);
                    }

                    if (rodzaj == 'U')
                    {
                        kwotaWartZak += Math.Round(taxedCena / (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero);
                    }

                    // Cost figure: REG and rodzaj 'U' use the net derived from the gross line
                    // value; other prefixes use srednia_cena_zakupu times quantity.
                    if(prefix == "REG")
                    {
                        wartBrutto = Math.Round(taxedCena / (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        wartBrutto =  Decimal.Parse(reader.GetValue(reader.GetOrdinal("srednia_cena_zakupu")).ToString()) * ilosc;
                    }
                    if (rodzaj == 'U')
                    {
                        wartBrutto = Math.Round(taxedCena / (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero);
                    }


                    Dictionary<int, Dictionary<int, decimal[]>> poszczegolneArtykulu = null;
                    if (!listObrot.TryGetValue(art_id, out poszczegolneArtykulu))
                    {
                        poszczegolneArtykulu = new Dictionary<int, Dictionary<int, decimal[]>>();
                        poszczegolneArtykulu.Add((int)'F', new Dictionary<int, decimal[]>());
                        poszczegolneArtykulu.Add((int)'G', new Dictionary<int, decimal[]>());
                        listObrot.Add(art_id, poszczegolneArtykulu);
                    }
                    if (poszczegolneArtykulu[(int)'G'].ContainsKey(nr_stawki_vat))
                    {
                        poszczegolneArtykulu[(int)'G'][nr_stawki_vat][0] += ilosc;
                        poszczegolneArtykulu[(int)'G'][nr_stawki_vat][1] += taxedCena;
                        poszczegolneArtykulu[(int)'G'][nr_stawki_vat][2] += wartBrutto;
                    }
                    else
                    {
                        poszczegolneArtykulu[(int)'G'].Add(nr_stawki_vat, new decimal[] { ilosc, taxedCena, wartBrutto, procent_vat });
                    }

                    listObrot[art_id] = poszczegolneArtykulu;



                }
                reader.Close();
                Dictionary<Int32, Decimal[]> tmpCollPrzyjecie = new Dictionary<Int32, Decimal[]>();


                // Only 'G' buckets are filled in this pass, so only they are summed. Net is
                // re-derived per VAT group from the summed gross.
                foreach (int art in listObrot.Keys)
                {
                    decimal ilosc = 0;
                    decimal wartTax = 0;
                    decimal wartNet = 0;
                    decimal wartWrtAsg = 0;


                    foreach (int stawkaVat in listObrot[art][(int)'G'].Keys)
                    {
                        ilosc += listObrot[art][(int)'G'][stawkaVat][0];
                        wartTax += listObrot[art][(int)'G'][stawkaVat][1];
                        wartWrtAsg += listObrot[art][(int)'G'][stawkaVat][2];
                        wartNet += Math.Round(listObrot[art][(int)'G'][stawkaVat][1] / (1 + (listObrot[art][(int)'G'][stawkaVat][3] / 100)), 2, MidpointRounding.AwayFromZero);

                    }
                    rowK = new decimal[] { ilosc, wartNet, wartTax, wartWrtAsg };
                    tmpCollPrzyjecie.Add(art, rowK);


                    if (!tmpColl1.TryGetValue(art, out rowK))
                    {
                        rowK = new decimal[] { 0, 0, 0, 0 };
                        tmpColl1.Add(art, rowK);
                    }
                    // Kind 'G' documents add to the running totals in the same slot order as
                    // invoices.
                    tmpColl1[art][0] += ilosc;
                    tmpColl1[art][1] += wartNet;
                    tmpColl1[art][2] += wartTax;
                    tmpColl1[art][3] += wartWrtAsg;

                }


                listObrot = new Dictionary<int, Dictionary<int, Dictionary<int, decimal[]>>>();
                tmpCollDictionary = new Dictionary<int, decimal[]>();
                // Lines of kind 'T' documents with line status 'K', each with price and quantity
                // before and after. As in the kind 'G' pass, all values are gross and go into the
                // 'G' bucket.
                PgSqlCommand cmRozchod = new PgSqlCommand("select poz.poz_id , poz.koryg_id,poz.ilosc ilosc, poz.wartosc_brutto ,d.kurs,d.skonto, poz.nr_stawki_vat,sv.procent_vat,a.rodzaj , poz.cena , a.prefiks, poz.srednia_cena_zakupu	, a.art_id ,\r\n"+
										"poz.cena_przed, poz.ilosc_przed\r\n"+
										"from dokument_sp d, pozycja poz , s_stawka_vat sv,artykul a\r\n"+
										"where  d.doksp_id = poz.doksp_id \r\n"+
										"and poz.nr_stawki_vat = sv.nr_stawki_vat \r\n"+
										"and poz.art_id = a.art_id\r\n"+
										"and d.RODZAJ = 'T'\r\n"+
										"and d.status = 'W'\r\n"+
										"and poz.status = 'K' " + warKont + warPre + warMag + " and date(d.data_wystawienia) >= :dataOd\r\n" +
										"   			   and date(d.data_wystawienia) <= :dataDo ", con);
                cmRozchod.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmRozchod.Parameters.AddWithValue("dataDo", dataDo.Date);
                DodajPrefiksy(cmRozchod, prefiksy);
                reader = cmRozchod.ExecuteReader();
                while (reader.Read())
                {
                    char rodzaj = char.Parse(reader.GetValue(reader.GetOrdinal("rodzaj")).ToString());
                    int art_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("art_id")).ToString());
                    int poz_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("poz_id")).ToString());
                    int koryg_id = Int32.Parse(reader.GetValue(reader.GetOrdinal("koryg_id")).ToString());
                    decimal ilosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString());
                    decimal cena = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena")).ToString());
                    decimal skon = decimal.Parse(reader.GetValue(reader.GetOrdinal("skonto")).ToString());
                    decimal kurs = decimal.Parse(reader.GetValue(reader.GetOrdinal("kurs")).ToString());
                    	kurs = waluta?1:kurs;


                    int nr_stawki_vat = Int32.Parse(reader.GetValue(reader.GetOrdinal("nr_stawki_vat")).ToString());
                    decimal procent_vat = decimal.Parse(reader.GetValue(reader.GetOrdinal("procent_vat")).ToString());

		                var prefix = reader["prefiks"].ToString();
                    decimal cenaPrzed = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena_przed")).ToString());
                    decimal iloscPrzed = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc_przed")).ToString());
                    var prefix2 = reader["prefiks"].ToString();
                    var taxedCena = Math.Round(Math.Round(Math.Round(Math.Round(cena * (1 - (skon / 100)), 2, MidpointRounding.AwayFromZero) * (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);

                    // Gross before correction uses the same four-step rounding as taxedCena, so
                    // both sides of the difference are rounded alike.
                    var taxedpCena = Math.Round(Math.Round(Math.Round(Math.Round(cenaPrzed * (1 - (skon / 100)), 2, MidpointRounding.AwayFromZero) * (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero) * iloscPrzed, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);

                     // Gross change, before minus after, positive for a reduction.
                     decimal odPrzekNet = taxedpCena - taxedCena;
                    if (rodzaj == 'K')
                    {
                        kwotaWartSpr -= Math.Round(odPrzekNet / (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero);
                    }
                    if (rodzaj == 'U')
                    {
                        kwotaWartZak -= Math.Round(odPrzekNet / (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero);
                    }
                    decimal wartBrutto =0;
                    // Cost figure: REG uses the net of the gross change, other prefixes use the
                    // average purchase price times the quantity removed. Rodzaj 'U' again
                    // overrides both with the net change.
                    if(prefix2 == "REG")
                    {
                        wartBrutto =  Math.Round(odPrzekNet / (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        wartBrutto =   Decimal.Parse(reader.GetValue(reader.GetOrdinal("srednia_cena_zakupu")).ToString()) * (iloscPrzed - ilosc);
                    }

                    if (rodzaj == 'U')
                    {
                        wartBrutto = Math.Round(odPrzekNet / (1 + (procent_vat / 100)), 2, MidpointRounding.AwayFromZero);
                    }


                    Dictionary<int, Dictionary<int, decimal[]>> poszczegolneArtykulu = null;
                    if (!listObrot.TryGetValue(art_id, out poszczegolneArtykulu))
                    {
                        poszczegolneArtykulu = new Dictionary<int, Dictionary<int, decimal[]>>();
                        poszczegolneArtykulu.Add((int)'F', new Dictionary<int, decimal[]>());
                        poszczegolneArtykulu.Add((int)'G', new Dictionary<int, decimal[]>());
                        listObrot.Add(art_id, poszczegolneArtykulu);
                    }
                    if (poszczegolneArtykulu[(int)'G'].ContainsKey(nr_stawki_vat))
                    {
                        poszczegolneArtykulu[(int)'G'][nr_stawki_vat][0] += iloscPrzed - ilosc;
                        poszczegolneArtykulu[(int)'G'][nr_stawki_vat][1] += odPrzekNet;
                        poszczegolneArtykulu[(int)'G'][nr_stawki_vat][2] += wartBrutto;
                    }
                    else
                    {
                        poszczegolneArtykulu[(int)'G'].Add(nr_stawki_vat, new decimal[] { iloscPrzed - ilosc, odPrzekNet, wartBrutto, procent_vat });
                    }

                    listObrot[art_id] = poszczegolneArtykulu;

                }
                reader.Close();
                Dictionary<Int32, Decimal[]> tmpCollRozchod = new Dictionary<Int32, Decimal[]>();

                foreach (int art in listObrot.Keys)
                {
                    decimal ilosc = 0;
                    decimal wartTax = 0;
                    decimal wartNet = 0;
                    decimal wartWrtAsg = 0;


                    // Net is re-derived per VAT group from the summed gross change, rounded once
                    // per group.
                    foreach (int stawkaVat in listObrot[art][(int)'G'].Keys)
                    {
                        ilosc += listObrot[art][(int)'G'][stawkaVat][0];
                        wartTax += listObrot[art][(int)'G'][stawkaVat][1];
                        wartWrtAsg += listObrot[art][(int)'G'][stawkaVat][2];
                        wartNet += Math.Round(listObrot[art][(int)'G'][stawkaVat][1] / (1 + (listObrot[art][(int)'G'][stawkaVat][3] / 100)), 2, MidpointRounding.AwayFromZero);

                    }
                    rowT = new decimal[] { ilosc, wartNet, wartTax, wartWrtAsg };
                    tmpCollRozchod.Add(art, rowT);


                    if (!tmpColl1.TryGetValue(art, out rowT))
                    {
                        rowT = new decimal[] { 0, 0, 0, 0 };
                        tmpColl1.Add(art, rowT);
                    }
                    // Kind 'T' changes are subtracted, like the 'K' corrections.
                    tmpColl1[art][0] -= ilosc;
                    tmpColl1[art][1] -= wartNet;
                    tmpColl1[art][2] -= wartTax;
                    tmpColl1[art][3] -= wartWrtAsg;
                }

                // Looks up each article's prefiks, indeks, nazwa and rotacja by id. The parameter
                // is declared once, and only its value changes per article.
                PgSqlCommand cmIndeks = new PgSqlCommand("select prefiks,indeks,nazwa, rotacja from artykul  where art_id = :aid", con);
                cmIndeks.Parameters.Add("aid", PgSqlType.Int);

                List<string> strColl = new List<string>();
                // Enumerates tmpColl1 in dictionary order with no sorting. Every article touched
                // by any pass appears once, even if its totals cancel to zero.
                foreach(KeyValuePair<int,decimal[]> art in tmpColl1)
                {
                    string indeks = "";
                    cmIndeks.Parameters["aid"].Value = art.Key;
                    PgSqlDataReader cmIndeksReader = cmIndeks.ExecuteReader();
                    // Only the first row is read, and its four columns are joined with '$' to form
                    // the article part of the line.
                    cmIndeksReader.Read();
                    indeks = cmIndeksReader[0] + "$" + cmIndeksReader[1] + "$" + cmIndeksReader[2] + "$" + cmIndeksReader[3];
                    cmIndeksReader.Close();
                    // After the article part come net, gross, net minus the cost figure, and
                    // quantity, with decimals turned to text in the current culture. Net 100,
                    // gross 123, cost 80 and quantity 4 give a margin field of 20.
                    string strB = indeks + "|" + art.Value[1] + "|" + art.Value[2] + "|" + (art.Value[1]-art.Value[3]) + "|" + art.Value[0];
                    strColl.Add(strB);
                }

                
                return strColl.ToArray();
            }
        }

        /// <summary>
        /// Binds prefiksy[i] to :pre{i}, in the same order as the placeholders built into warPre.
        /// With an empty list it adds nothing.
        /// </summary>
        private static void DodajPrefiksy(PgSqlCommand cmd, List<string> prefiksy)
        {
            for (int i = 0; i < prefiksy.Count; i++)
            {
                cmd.Parameters.AddWithValue("pre" + i, prefiksy[i]);
            }
        }

        /// <summary>
        /// Collects every single-quoted piece of lista and skips text outside quotes. A doubled
        /// apostrophe inside quotes becomes one apostrophe. An opening quote with no closing one
        /// takes the rest of the string. For example, "'AB','C''D'" yields AB and C'D.
        /// </summary>
        private static List<string> RozbierzListePrefiksow(string lista)
        {
            List<string> wynik = new List<string>();
            int i = 0;
            while (i < lista.Length)
            {
                if (lista[i] == '\'')
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    i++;
                    while (i < lista.Length)
                    {
                        if (lista[i] == '\'')
                        {
                            // A doubled apostrophe is an escaped one: append a single apostrophe
                            // and step past both characters.
                            if (i + 1 < lista.Length && lista[i + 1] == '\'')
                            {
                                sb.Append('\'');
                                i += 2;
                                continue;
                            }
                            // A lone apostrophe closes the piece, and the outer i++ then steps
                            // past it.
                            break;
                        }
                        sb.Append(lista[i]);
                        i++;
                    }
                    wynik.Add(sb.ToString());
                }
                // Moves past a closing quote or past any character outside quotes, such as the
                // commas between pieces.
                i++;
            }
            return wynik;
        }


        
    }
}
