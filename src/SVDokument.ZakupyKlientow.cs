/*
 * Builds sales summaries for one customer from PostgreSQL tables and wraps a wider document-list
 * loader. KlienciZakupyTowary runs four queries one after another on a connection the caller
 * supplies. They cover invoice positions, correction positions (each with a lookup of the position
 * it corrects), the customer's assigned user, and warehouse issue totals. The results are packed
 * into one string by ZbudujStringDoListy. ZwrocPozycjeDokumentuRaportPrefiksObroty opens and
 * closes its own connection and returns pipe-separated rows. The three ZaladujDokument* methods
 * only fix argument sets for the obsolete-marked overload of ZaladujDokumentySpMag.
 */
using System;
using System.Data;

using System.Text; 

using System.Collections.Generic;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Extensions;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    { 
        /// <summary>
        /// Sums a customer's sales from data_od through data_do, both days included, and returns
        /// them as one list string. The connection is used but not closed here, so the caller keeps
        /// ownership of it. When regeneracje is false, articles of kind 'K' are left out of both
        /// the invoice query and the correction query.
        /// </summary>
        private string KlienciZakupyTowary(int idk, DateTime data_od, DateTime data_do, PgSqlConnection conn, bool regeneracje)
        {
            // Net value of invoice positions multiplied by kurs. Corrections that change only the
            // price later adjust this total too.
            decimal wartosc_netto = 0;

            // Net value taken away by corrections that change quantity, summed as value before
            // minus value after.
            decimal wartosc_netto2 = 0;
            decimal ilosc_towarow = 0;
            decimal koszt_dokumentu_netto = 0;
            decimal ilosc_towarow_korygowane = 0;
            decimal ilosc_zwrotow = 0;
            // Distinct doksp_id values: faktury holds invoices of kind 'F' and faktury2 those of
            // kind 'G'. korekty holds corrections of kind 'K' and korekty2 those of kind 'T'. Only
            // the counts of these lists are returned.
            List<decimal> faktury = new List<decimal>();
            List<decimal> faktury2 = new List<decimal>();
            List<decimal> korekty = new List<decimal>();
            List<decimal> korekty2 = new List<decimal>();
            string regeneracje_txt = "";


            // The appended clause starts with a space so it joins the SQL text cleanly; it filters
            // on the article table alias a.
            if (regeneracje == false)
            {
                regeneracje_txt = " and  a.rodzaj<>'K' ";
            }
            

            //faktury sprzedazy
            PgSqlCommand pc = new PgSqlCommand(@"SELECT p.poz_id, p.ilosc, p.cena, d.skonto, d.doksp_id, d.kurs, d.rodzaj
											FROM pozycja p, artykul a, dokument_sp d
										 WHERE d.doksp_id=p.doksp_id and d.kontr_id=:idk
													and date(data_wystawienia) >= :data1 and date(data_wystawienia) < :data2
													and d.rodzaj in ('F', 'G') and p.zrodlo='F' and d.status='W'
													AND a.art_id = p.art_id AND " + SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("d.znacznik") + " " + regeneracje_txt, conn);


            pc.Parameters.Add("idk", PgSqlType.Double).Value = idk;
            pc.Parameters.Add("data1", PgSqlType.Date).Value = data_od;
            pc.Parameters.Add("data2", PgSqlType.Date).Value = data_do.AddDays(1);

            PgSqlDataReader pdr = pc.ExecuteReader();

            // wypelniam tabele faktury o wszystkie doksp_id poszczegolnych faktur

            while (pdr.Read())
            {
                decimal ilosc = pdr.GetDecimal(1);
                decimal cena = pdr.GetDecimal(2);
                decimal skonto = pdr.GetDecimal(3);
                decimal kurs = pdr.GetDecimal(5);

                ilosc_towarow = ilosc_towarow + ilosc;

                // Unlike the correction values, this product is not rounded per line. Example:
                // ilosc 3, cena 20, skonto 5, kurs 1 gives 3 × 20 × 0.95 × 1 = 57.
                wartosc_netto = wartosc_netto + ilosc * cena * (decimal.One - skonto / 100) * kurs;

                //sprawdzam czy faktura to faktura czy gotowka
                if (pdr.GetString(6) == "F")
                {
                    // An invoice with several positions returns several rows. The Contains check
                    // makes each doksp_id count once in the document totals.
                    if (faktury.Contains(decimal.Parse(pdr.GetValue(4).ToString())))
                    { }
                    else
                    {
                        faktury.Add(decimal.Parse(pdr.GetValue(4).ToString()));
                    }
                }
                else
                {
                    if (faktury2.Contains(decimal.Parse(pdr.GetValue(4).ToString())))
                    { }
                    else
                    {
                        faktury2.Add(decimal.Parse(pdr.GetValue(4).ToString()));
                    }
                }

            }
            pdr.Close();


            // pobranie korekt sprzedazy
            pc = new PgSqlCommand(@"SELECT p.koryg_id, p.ilosc, p.cena, d.skonto, d.doksp_id, d.kurs , p.ilosc_przed, p.cena_przed, d.rodzaj
											FROM pozycja p, artykul a, dokument_sp d
										 WHERE d.doksp_id=p.doksp_id and d.kontr_id=:idk
													and date(data_wystawienia) >= :data1 and date(data_wystawienia) < :data2
													and d.rodzaj in ('K', 'T') and d.status in ('W','F') and p.status='K'
													AND a.art_id = p.art_id " + regeneracje_txt + " order by date(data_wystawienia)", conn);


            pc.Parameters.Add("idk", PgSqlType.Double).Value = idk;

            pc.Parameters.Add("data1", PgSqlType.Date).Value = ZwrocDatePolnoc(data_od);
            // data_do.AddDays(1) makes the upper bound exclusive at midnight after data_do, so the
            // whole last day is included, as in the invoice query above.
            pc.Parameters.Add("data2", PgSqlType.Date).Value = ZwrocDatePolnoc(data_do.AddDays(1));  // bo data_do ma tylko dni!

            pdr = pc.ExecuteReader();

            while (pdr.Read())
            {
                // Column 0 is koryg_id, the id of the original position, which is used below to
                // fetch that position's discount.
                decimal poz_id = pdr.GetDecimal(0);
                decimal ilosc = pdr.GetDecimal(1);
                decimal cena = pdr.GetDecimal(2);
                decimal ilosc_przed = pdr.GetDecimal(6);
                decimal cena_przed = pdr.GetDecimal(7);

                // Only column 2 (the original document's skonto) is read from this lookup. The
                // quantity and price before correction come from ilosc_przed and cena_przed on the
                // correction row itself.
                PgSqlCommand q = new PgSqlCommand(@"SELECT ilosc, cena, skonto 
											from pozycja p, dokument_sp d 
											where poz_id=:idpoz and p.doksp_id=d.doksp_id", conn);

                q.Parameters.Add("idpoz", PgSqlType.Double).Value = poz_id;

                PgSqlDataReader r = q.ExecuteReader();
                r.Read();

                decimal ilosc_przed_d = ilosc_przed;
                decimal cena_przed_d = cena_przed;
                decimal stary_skonto = r.GetDecimal(2);
                decimal skonto = pdr.GetDecimal(3);
                decimal kurs = pdr.GetDecimal(5);


                // Both sides are rounded to 2 places, away from zero. Example: before 10 × 5 with
                // 10% discount and kurs 1 gives 45.00; after 8 × 5 with the same discount gives
                // 36.00.
                decimal s_p = Math.Round(ilosc_przed_d * cena_przed_d * (decimal.One - stary_skonto / 100) * kurs, 2, MidpointRounding.AwayFromZero);
                decimal s = Math.Round(ilosc * cena * (decimal.One - skonto / 100) * kurs, 2, MidpointRounding.AwayFromZero);

                // This is positive when a correction lowers the quantity. In the example above it
                // adds 2.
                ilosc_towarow_korygowane = ilosc_towarow_korygowane + (ilosc_przed_d - ilosc);

                // When the quantity changed, the difference goes to wartosc_netto2 and the
                // correction document is counted. When the quantities are equal, only the invoice
                // total is shifted and no document is counted.
                if (ilosc != ilosc_przed_d)
                {
                    wartosc_netto2 = wartosc_netto2 + (s_p - s);

                    if (pdr.GetString(8) == "K")
                    {
                        if (korekty.Contains(decimal.Parse(pdr.GetValue(4).ToString())))
                        { }
                        else
                        {
                            korekty.Add(decimal.Parse(pdr.GetValue(4).ToString()));
                        }
                    }
                    else
                    {
                        if (korekty2.Contains(decimal.Parse(pdr.GetValue(4).ToString())))
                        { }
                        else
                        {
                            korekty2.Add(decimal.Parse(pdr.GetValue(4).ToString()));
                        }
                    }
                }
                else
                {
                    // Example: s_p 45 and s 40 lower wartosc_netto by 5.
                    wartosc_netto = wartosc_netto - s_p + s;
                }

                r.Close();

                decimal zwroty = 0;
                ilosc_zwrotow = ilosc_zwrotow + zwroty;
            }
            pdr.Close();

            string przyklejka = "";
            // Finds the name of the user linked to the customer through nr_obslugi. przyklejka
            // stays empty when nothing matches.
            PgSqlCommand k2 = new PgSqlCommand(@"select u.nazwisko_imie from kontrahent k, uzytkownik u 
										where u.uzyt_id=k.nr_obslugi and k.kontr_id=:kid", conn);
            k2.Parameters.Add("kid", PgSqlType.Double).Value = idk;
            pdr = k2.ExecuteReader();
            if (pdr.HasRows)
            {
                pdr.Read();
                przyklejka = pdr.GetString(0);
            }
            pdr.Close();


            // koszt dokumentu MGB w podanym przedziale czasowym
            PgSqlCommand pdz = new PgSqlCommand("select coalesce(sum(ilosc),0), coalesce(round(sum(p.ilosc*p.cena*d.kurs),2),0) as wartosc from dokument_mag d, pozycja p where d.rodzaj='W' and p.dokmag_id=d.dokmag_id and p.status='S'\r\n\t\t\t\t\t\t\t\t\tand d.kontr_id=:idk\r\n\t\t\t\t\t\t\t\t\tand date(data_wystawienia) >= :data1 and date(data_wystawienia) < :data2", conn);
            pdz.Parameters.Add("idk", PgSqlType.Double).Value = idk;
            pdz.Parameters.Add("data1", PgSqlType.Date).Value = ZwrocDatePolnoc(data_od);
            pdz.Parameters.Add("data2", PgSqlType.Date).Value = ZwrocDatePolnoc(data_do.AddDays(1));  // bo data_do ma tylko dni!

            koszt_dokumentu_netto = 0;
            decimal waartosc_netto = 0;
            pdr = pdz.ExecuteReader();
            if (pdr.HasRows)
            {
                pdr.Read();
                // Column 0 is the summed quantity and goes into koszt_dokumentu_netto. Column 1 is
                // the summed value, rounded to 2 places.
                koszt_dokumentu_netto = pdr.GetDecimal(0);
                waartosc_netto = pdr.GetDecimal(1);
            }
            pdr.Close();


            // decimal.ToString follows the current culture. Only the two net values have commas
            // replaced by dots; the other numbers keep the culture's separator.
            return ZbudujStringDoListy(wartosc_netto.ToString().Replace(',', '.'),
                                        wartosc_netto2.ToString().Replace(',', '.'),
                                        faktury.Count.ToString(),
                                        faktury2.Count.ToString(),
                                        korekty.Count.ToString(),
                                        korekty2.Count.ToString(),
                                        ilosc_towarow.ToString(),
                                        ilosc_towarow_korygowane.ToString(),
    ilosc_zwrotow.ToString(),
                                        koszt_dokumentu_netto.ToString(),
    waartosc_netto.ToString(),
                                              przyklejka);

        }

        /// <summary>
        /// Returns positions of F/G invoices with status 'W' for one customer on one calendar day,
        /// limited to articles whose prefix is in a comma-separated list.
        /// </summary>
        public string[] ZwrocPozycjeDokumentuRaportPrefiksObroty(int idKon, string prefiks, DateTime data)
        {
            List<string> lista = new List<string>();
            PgSqlConnection conn = GetConnectionPostG();

            // A null prefiks becomes one empty prefix. Each prefix gets its own named parameter,
            // so the values are bound rather than written into the SQL text.
            string[] prefiksy = (prefiks ?? "").Split(',');
            List<string> nazwyParametrow = new List<string>();
            for (int i = 0; i < prefiksy.Length; i++)
            {
                nazwyParametrow.Add(":prefiks" + i);
            }

            PgSqlCommand pc = new PgSqlCommand(@"select ART.PREFIKS,ART.INDEKS,ART.NAZWA,POZ.ILOSC,POZ.CENA,DOK.KURS, DOK.SKONTO,DOK.NUMER 
											from POZYCJA poz,DOKUMENT_sp dok,ARTYKUL art 
											where POZ.DOKsp_id = DOK.DOKsp_id
											and ART.ART_id = POZ.ART_id
											and DOK.STATUS = 'W' 
											and DOK.rodzaj in ('F','G') 
											and ART.PREFIKS in (" + string.Join(",", nazwyParametrow) + @")
											and DOK.KONTR_ID = :idKon
											and date(DOK.DATA_WYSTAWIENIA) = :data
							order by date(DOK.DATA_WYSTAWIENIA) desc", conn);



            pc.Parameters.AddWithValue("idKon", idKon);
            pc.Parameters.AddWithValue("data", data);
            for (int i = 0; i < prefiksy.Length; i++)
            {
                // Whitespace and single quotes are stripped from each prefix. Example: "'AB', CD"
                // binds prefiks0 = AB and prefiks1 = CD.
                pc.Parameters.AddWithValue("prefiks" + i, prefiksy[i].Trim().Trim('\''));
            }


            PgSqlDataReader pd = pc.ExecuteReader();

            while (pd.Read())
            {
                // Each row is joined as prefix|index|name|quantity|price|kurs|skonto|document
                // number.
                lista.Add(pd[0].ToString() + "|" + pd[1].ToString() + "|" + pd[2].ToString() + "|" + pd[3].ToString() + "|" + pd[4].ToString() + "|" + pd[5].ToString() + "|" + pd[6].ToString() + "|" + pd[7].ToString());
            }
            pd.Close();
            conn.Close();

            return lista.ToArray();

        }

        public string[] ZaladujDokumentySpMag(int kontr_id, string rodzaj, string podtyp, int dok_id, bool gora_dol, int rozmiar,
                                              string status, string docelowo, int filia_id, DateTime data_od, DateTime data_do, int sort_kontr, string filtr_uwagi, int uzytkownik_id, bool ukryjSystemowe)
        {
#pragma warning disable 618
            return ZaladujDokumentySpMag(kontr_id, rodzaj, podtyp, dok_id, gora_dol, rozmiar, status, "", docelowo, false, filia_id, data_od, data_do, sort_kontr, filtr_uwagi, uzytkownik_id, ukryjSystemowe, null);
#pragma warning restore 618
        }

        /// <summary>
        /// Loads one document by dok_id with size 1, customer 0 and DateTime.MinValue for both
        /// dates. Returns the first entry, or "" when nothing comes back.
        /// </summary>
        public string ZaladujDokumentSpMag(int dok_id, string rodzaj, string podtyp, int filia_id, int sort_kontr, string filtr_uwagi, int uzytkownik_id, bool ukryjSystemowe)
        {
#pragma warning disable 618
            var dokumenty = ZaladujDokumentySpMag(0, rodzaj, podtyp, dok_id, true, 1, "", "=", "", false, filia_id, DateTime.MinValue, DateTime.MinValue, sort_kontr, filtr_uwagi, uzytkownik_id, ukryjSystemowe, null);
#pragma warning restore 618

            if (dokumenty.Length != 0)
            {
                return dokumenty[0];
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// Loads up to 80 entries for dok_id with gora_dol false and filia_id -1. It passes true in
        /// the bool slot where the other two wrappers pass false.
        /// </summary>
        public string[] ZaladujDokumentySpMagKorektyDlaFA(string rodzaj, string podtyp, int dok_id)
        {
#pragma warning disable 618
            return ZaladujDokumentySpMag(0, rodzaj, podtyp, dok_id, false, 80, "", "=", "", true, -1, DateTime.MinValue, DateTime.MinValue, 0, "", 0, false, null);
#pragma warning restore 618
        }
    }
}
