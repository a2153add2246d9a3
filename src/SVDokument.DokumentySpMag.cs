/*
 * Builds and runs a paged listing of sales and warehouse documents from PostgreSQL and turns each
 * row into one delimited text record for a list view. ZaladujDokumentySpMag first decodes the
 * rodzaj and status codes into SQL filter fragments, then picks one of several query templates and
 * passes it through SkorygujZapytanie before running it. A separate count-and-sum query over the
 * same filters, without the paging condition, supplies the totals for the trailing ZLICZ record.
 * While walking the buffered rows it runs extra lookups on the same connection for contractor
 * data, the latest KSeF queue status and linked-document amounts, caching contractor data per id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {
        /// <summary>
        /// Returns one record per emitted document, then a ZLICZ record with count, net sum, net in
        /// PLN and VAT in PLN. Paging is keyset based: dok_id is the key of the last row already
        /// shown (-1 for the first page), rozmiar the page size, gora_dol the direction, and rowne
        /// is appended to the comparison sign, so "=" makes the bound inclusive. status and
        /// docelowo are pasted into SQL "in" lists, so they must arrive already quoted and comma
        /// separated, e.g. "'W','Z'". A passed conn_source is used and left open.
        /// </summary>
        internal string[] ZaladujDokumentySpMag(int kontr_id, string rodzaj, string podtyp, int dok_id,
            bool gora_dol, int rozmiar, string status, string rowne, string docelowo, bool korekty_dla_fa,
            int filia_id, DateTime data_od, DateTime data_do, int sort_kontr, string filtr_uwagi,
            int uzytkownik_id, bool ukryjSystemowe, PgSqlConnection conn_source)
        {
            List<string> wynik = new List<string>();
            PgSqlCommand cmd_kontr = null;
            // Contractor cache keyed by kontr_id, holding one joined string per contractor that is
            // split back on each hit, so each contractor is queried at most once per call when no
            // contractor filter is given.
            Dictionary<int, string> slownik = new Dictionary<int, string>();
            string tekst_polecenia = "";
            bool tylkoBrakGenerowanychPN = false;
            // "'N'" is a pseudo-status: it sets a flag for the extra condition added further down
            // and clears status, so no "d.status in" list is built from it.
            if (status == "'N'")
            {
                tylkoBrakGenerowanychPN = true;
                status = "";
            }
            // Numbers already emitted; only the keys matter, the value 0 is never read.
            Dictionary<string, int> lista_numerow = new Dictionary<string, int>();
            // Without a passed connection a new one is taken here and closed at the end of the
            // method.
            PgSqlConnection conn = conn_source ?? GetConnectionPostG();
            string filtr = "";
            // Key column used for both sorting and the keyset condition: the document id, or
            // zbiorcza_id when rodzaj carries '@' and the collective correction table is queried.
            string val_liczba = " d.doksp_id ";
            if (rodzaj.IndexOf("@") != -1)
                val_liczba = " zbiorcza_id ";
            // Default is newest first with "<". Example: gora_dol false, rowne "", dok_id 500
            // gives "d.doksp_id <:dok_id" with descending order, i.e. the next rozmiar documents
            // below 500; gora_dol true gives ">" with ascending order.
            string znak_rownosci = "<" + rowne, sortowanie = " order by " + val_liczba + " desc";
            if (gora_dol)
            {
                znak_rownosci = ">" + rowne;
                sortowanie = " order by " + val_liczba;
            }
            // Contractor sorting orders by the contractor abbreviation first; the keyset condition
            // below is then not added and dok_id is bound as :rn instead.
            if (sort_kontr != 0)
                sortowanie = " order by d.kontr_skrot, " + val_liczba + " desc";
            if (rodzaj.IndexOf(',') != -1)
                sortowanie = sortowanie.Replace("d.rodzaj,", "");
            // The :kontr_id value is bound later, on both the count command and the main command.
            if (kontr_id != 0)
                filtr = " and d.kontr_id=:kontr_id ";
            if (status != "")
                filtr += " and d.status in (" + status + ") ";
            if (docelowo != "")
                filtr += " and d.docelowo in (" + docelowo + ")  ";

            // Prepared once and reused for every contractor lookup by changing only the kid
            // parameter value.
            cmd_kontr = new PgSqlCommand("select skrot, miesiac_platnosci, dzien_platnosci, termin_platnosci, " +
                                            "rodzaj_terminu_platnosci, trasa_kod, nr_waluty, fiks, rodzaj_kraj, priorytet, nazwa, min_logistyczne " +
                                            "from kontrahent where kontr_id=:kid", conn);
            cmd_kontr.Parameters.Add("kid", PgSqlType.Int);
            if (filia_id > 0)
                filtr += " and d.filia_id=" + filia_id.ToString();

            if (uzytkownik_id != 0)
                filtr += " and d.utworzyl_id=" + uzytkownik_id;

            // Hides documents created with utworzyl_id 0.
            if (ukryjSystemowe)
                filtr += " and d.utworzyl_id!=0";

            // The date filter applies only when both bounds are set; it compares the date part of
            // data_wystawienia, inclusive at both ends.
            if (data_od != DateTime.MinValue && data_do != DateTime.MinValue)
                filtr += " and date(d.data_wystawienia) between :dataod and :datado ";

            // Cash lists arrive as "'G'|n": n is parsed as bit flags, bit 1 keeping only
            // non-fiscalized documents and bit 2 excluding documents with znacznik bit 2 set.
            // Example: "'G'|3" adds both conditions and rodzaj becomes "'G'". A value without a
            // "|n" part fails at ords[1] before the try block.
            if (rodzaj.IndexOf('G') != -1)  //gotowka
            {
                string[] ords = rodzaj.Split('|');
                rodzaj = "'G'";
                int konf_gotowki = Int32.Parse(ords[1]);
                if ((konf_gotowki & 1) == 1)
                    filtr += " and zafiskalizowany='N' ";
                if ((konf_gotowki & 2) == 2)
                    filtr += " and ((d.znacznik & 2)=0) ";
            }
            Boolean czy_z_listy_wystawionych = false;
            // The issued-documents variant adds its filter and sets a flag that the row loop uses
            // to skip W documents by their dok_sprzedazy_fgn flags.
            if (rodzaj == "'W'|1")
            {
                czy_z_listy_wystawionych = true;
                rodzaj = "'W'";
                filtr += " and ((d.znacznik_mag & 2)=0) and d.status in ('W','Z') ";
            }
            string opcjonalne_joiny = "";
            Boolean czyRW = false;
            // The mw alias exists only for W lists; in every other list any "mw.status" left in
            // the query text is replaced by -1 after SkorygujZapytanie.
            if (rodzaj == "'W'")
                opcjonalne_joiny += " left outer join magazyn_wydanie mw on d.dokmag_id=mw.dokmag_id ";

            Boolean czyKFSzablon = false;
            // X variants all end as "'X'" but differ in status filter and in the flags czyRW and
            // czyKFSzablon, which the row loop then checks against znacznik bits 8 and 1024.
            if (rodzaj == "'X'") //wykaz wysylek
            {
                rodzaj = "'X'";
                filtr += " and status in ('Z','I') ";
            }
            if (rodzaj == "'X'|2") //tylko wykazy zbiorcze zlecen w magazynie
            {
                rodzaj = "'X'";
                czyRW = true;
                filtr += " and status='Z' ";
            }
            if (rodzaj == "'X'|3")
            {
                rodzaj = "'X'";
                czyRW = true;
                filtr += " and status='Z' and uwagi not like 'FK %' ";
            }
            if (rodzaj == "'X'|4") //tylko wykazy zbiorcze mag lub i otwarte
            {
                rodzaj = "'X'";
                filtr += " and status in ('Z','I') ";
                czyKFSzablon = true;
            }

            // Both D variants are reduced to "'D'" with a check flag condition, sprawdzona_mag for
            // one and sprawdzona_pm for the other.
            if (rodzaj == "'D'|'S'")
            {
                rodzaj = "'D'";
                filtr += " and d.sprawdzona_mag='M' ";
            }
            if (rodzaj == "'D'|1")
            {
                rodzaj = "'D'";
                filtr += " and d.sprawdzona_pm='S' ";
            }
            // Case-insensitive substring match: the bound value is the lowered text wrapped in %
            // wildcards.
            if (filtr_uwagi != "")
                filtr = filtr + " and lower(d.uwagi) like :filtr_uwagi ";
            // Only for the 'N' pseudo-status: excludes documents whose linked number contains
            // "-PzM" and documents in status Z.
            if (tylkoBrakGenerowanychPN)
            { // brak dokumentow wygenerowanych lub wystawionych FS dal WZ
                filtr += " AND d.nr_dok_powiazanego NOT LIKE '%-PzM%' AND status <> 'Z'";
            }
            // Taken before the keyset condition, so the totals cover the whole filtered set and
            // not just the current page.
            string filtr_ze_wszystkiego = filtr;
            // With dok_id -1 no bound is added and the page starts from the first row in sort
            // order.
            if (sort_kontr == 0 && dok_id != -1)
                filtr = filtr + " and " + val_liczba + znak_rownosci + ":dok_id ";

            string limit = " limit " + rozmiar.ToString();

            // Templates are tried in this order: '@', correction kinds, F|G|D|Z, a contractor
            // filter or X, '*', then the generic one; so a '*' list reaches its own template only
            // when kontr_id is 0. The '@' template selects constants for the missing columns so
            // every branch yields the column names the loop reads.
            if (rodzaj.IndexOf("@") != -1) //korygujace zbiorcze VAT zbiorczy
                tekst_polecenia = "select numer, data_wystawienia, netto, vat, netto_pln, vat_pln, 1 as kurs," +
                                                                    @"
                                                                    status, '' as dok_sprzedazy, '' as docelowo, stan_wydrukowania, uwagi, d.kontr_id, 
                                                                    '' as nr_dok_powiazanego, '' as nr_fakt_dostawcy,	0 as kontr_id_odbiorca,
                                                                     zbiorcza_id as iddokm, zbiorcza_id as dok_id, '' as numer_korygowanej, d.nr_waluty, 
                                                                    0 as skonto, termin_platnosci, '@' as rodzaj, d.edycja_id, 0 as znacznik, <id_powiazanego>, '' as dok_sprzedazy_fgn,
                                                                    nr_sposobu_platnosci, 'N' as zafiskalizowany, d.filia_id, 0 as marza, 0 as narzut, '' as tytul_korekty, '' as trasa, '' as pochodzenie_korekty, 
                                                                    0 as nr_magazynu, rodzaj_zb, 0 as utworzyl_id, 0 as kwota_pozostala, 'N' as sprawdzona_mag, 'N' as sprawdzona_pm, -1 as status_mag_wydanie
                                                                     from korekta_zbiorcza d	where 1=1 " + filtr + sortowanie + limit;
            else if (rodzaj.ContainsAny("K|T|{"))
            {
                // Listing corrections of one document replaces the whole filter with a match on
                // the corrected document's id, so contractor, date and status filters are dropped.
                if (korekty_dla_fa == true)
                    filtr = " and nr.doksp_id=:dok_id ";

                // Self-join on id_powiazanego supplies the corrected document's number; for rodzaj
                // 'K' the linked number comes from the collective correction. rodzaj is compared
                // with "=", so this branch expects a single kind.
                tekst_polecenia = @"select d.numer, d.data_wystawienia, d.netto, d.vat, d.kurs, 
                                                                    d.status, 'a' as dok_sprzedazy, d.stan_wydrukowania, d.uwagi, 
                                                                    d.kontr_id, d.numerksef,
                                                                    case when d.rodzaj='K' then	kz.numer else d.nr_dok_powiazanego end as nr_dok_powiazanego, d.nr_fakt_dostawcy, " + val_liczba + @" as iddokm, d.doksp_id as dok_id, nr.numer as numer_korygowanej, 
                                                                    d.nr_waluty, d.skonto, d.id_powiazanego, d.nr_sposobu_platnosci, 0 as kontr_id_odbiorca,
                                                                    'a' as docelowo, d.termin_platnosci, d.rodzaj, d.edycja_id, d.znacznik, '' as dok_sprzedazy_fgn,
                                                                    d.zafiskalizowany, d.filia_id, d.marza, d.narzut, d.tytul_korekty, '' as trasa, d.pochodzenie_korekty, 0 as nr_magazynu, d.utworzyl_id, 0 as kwota_pozostala,
                                                                     'N' as sprawdzona_mag, 'N' as sprawdzona_pm, -1 as status_mag_wydanie
                                                                     from dokument_sp d left outer join korekta_zbiorcza kz on d.zbiorcza_id=kz.zbiorcza_id,
                                                                				dokument_sp nr
                                                                 where d.rodzaj =" + rodzaj + @" and d.id_powiazanego=nr.doksp_id " + filtr + sortowanie + limit;
            }
            else if (rodzaj.ContainsAny("F|G|D|Z"))
                tekst_polecenia = @"select d.numer, d.data_wystawienia, d.netto, d.vat, d.kurs, 
								d.status, d.numerksef ,'a' as dok_sprzedazy, 'a' as docelowo, d.stan_wydrukowania, d.uwagi,  d.kontr_id, 
								d.nr_dok_powiazanego,d.nr_fakt_dostawcy, " + val_liczba + @" as iddokm, d.doksp_id as dok_id, '' as numer_korygowanej, d.nr_waluty, 0 as kontr_id_odbiorca,
								d.skonto, d.termin_platnosci, d.rodzaj, d.edycja_id, d.znacznik, d.id_powiazanego, '' as dok_sprzedazy_fgn,
								d.nr_sposobu_platnosci, d.zafiskalizowany, d.filia_id, d.marza, d.narzut, d.tytul_korekty, d.zbiorcza_id, '' as trasa, '' as pochodzenie_korekty, 
								0 as nr_magazynu, d.utworzyl_id, 0 as kwota_pozostala, <sprawdzona_mag>, <sprawdzona_pm>, -1 as status_mag_wydanie,
								case when d.status = 'W' then case when id_powiazanego is not null then 'T' else case when w.splacona_kwota_pln = 0 then 'N' else case when w.wartoscpln - w.splacona_kwota_pln = 0 then 'T' else 'C'  end END end else '' end splacona
								from dokument_sp d Left outer join wierzytelnosc w on w.doksp_id= d.doksp_id
								where d.rodzaj in (" + rodzaj + ")  " + filtr + sortowanie + limit;
            else if (kontr_id > 0 || rodzaj.IndexOf('X') != -1) //zapytanie z konkretnym id objawia sie tutaj
                tekst_polecenia = @"select numer, data_wystawienia, netto, vat, kurs, 
											d.status, <dok_sprzedazy>, <docelowo>, stan_wydrukowania, uwagi, d.kontr_id, 
											d.nr_dok_powiazanego,d.nr_fakt_dostawcy, " + val_liczba + @" as iddokm, d.doksp_id as dok_id, '' as numer_korygowanej, d.nr_waluty, 0 as kontr_id_odbiorca,
											skonto, <termin_platnosci>, d.rodzaj, d.edycja_id, <znacznik>, <id_powiazanego>, <dok_sprzedazy_fgn>,
											<nr_sposobu_platnosci>, <zafiskalizowany>, d.filia_id, d.marza, d.narzut, <trasa>, '' as pochodzenie_korekty, 
											<nr_magazynu>, d.utworzyl_id, <kwota_pozostala>, <sprawdzona_mag>, <sprawdzona_pm>, -1 as status_mag_wydanie,
											  coalesce((select count(1)  from pozycja p where p.doksp_id = d.doksp_id ),0) iloscZlozonych,
											coalesce((select count(1)  from pozycja p where p.id_powiazanej= d.doksp_id ), 0) iloscOczekujacych
                                                                                <external_id>
											 from dokument_sp d " + opcjonalne_joiny + " where d.doksp_id in (select doksp_id from dokument_sp where rodzaj in (" + rodzaj + ")  " + filtr.Replace("d.", "") + ") " + sortowanie + limit;
            else if (rodzaj == "'*'") //dokument mm docelowy
            {
                // MM target documents take nr_magazynu from dok_sp_mm_docelowy, joined by
                // id_powiazanego.
                tekst_polecenia = @"select numer, data_wystawienia, netto, vat, kurs, 
                                d.status, <dok_sprzedazy>, <docelowo>, d.stan_wydrukowania, d.uwagi, d.kontr_id, 
                                d.nr_dok_powiazanego,d.nr_fakt_dostawcy, " + val_liczba + @" as iddokm, d.doksp_id as dok_id, '' as numer_korygowanej, d.nr_waluty, 0 as kontr_id_odbiorca,
                                skonto, <termin_platnosci>, d.rodzaj, d.edycja_id, <znacznik>, <id_powiazanego>, <dok_sprzedazy_fgn>,
                                <nr_sposobu_platnosci>, <zafiskalizowany>, d.filia_id, d.marza, d.narzut, <trasa>, '' as pochodzenie_korekty, dmm.nr_magazynu as nr_magazynu, d.utworzyl_id, <kwota_pozostala>,
                                <sprawdzona_mag>, <sprawdzona_pm>, <status_mag_wydanie>
                                 from dokument_sp d " + opcjonalne_joiny + " join dok_sp_mm_docelowy dmm on d.id_powiazanego = dmm.doksp_id where rodzaj in (" + rodzaj + ")  " + filtr + sortowanie + limit;
            }
            else
                tekst_polecenia = @"select numer, data_wystawienia, netto, vat, kurs, 
                                    d.status, <dok_sprzedazy>, <docelowo>, d.stan_wydrukowania, d.uwagi, d.kontr_id, 
                                    d.nr_dok_powiazanego,d.nr_fakt_dostawcy, " + val_liczba + @" as iddokm, d.doksp_id as dok_id, '' as numer_korygowanej, d.nr_waluty, 0 as kontr_id_odbiorca,
                                    skonto, <termin_platnosci>, d.rodzaj, d.edycja_id, <znacznik>, <id_powiazanego>, <dok_sprzedazy_fgn>,
                                    <nr_sposobu_platnosci>, <zafiskalizowany>, d.filia_id, d.marza, d.narzut, <trasa>, '' as pochodzenie_korekty, <nr_magazynu>, d.utworzyl_id, <kwota_pozostala>,
                                    <sprawdzona_mag>, <sprawdzona_pm>, <status_mag_wydanie>
                                     from dokument_sp d " + opcjonalne_joiny + " where rodzaj in (" + rodzaj + ")  " + filtr + sortowanie + limit;

            // Totals exclude status S and use the unpaged filter; net in PLN is rounded per
            // document to two places before summing, VAT in PLN is not.
            string tekst_policzenia = "select count(*), sum(netto), sum(round(netto*kurs,2)), sum(vat*kurs) from dokument_sp d" +
                                        @"
											where d.status<>'S' and rodzaj in (" + rodzaj + @")  " + filtr_ze_wszystkiego;
            // Placeholders in angle brackets are left in the text for SkorygujZapytanie, which
            // receives rodzaj along with the query text.
            tekst_policzenia = SkorygujZapytanie(rodzaj, tekst_policzenia);

            if (rodzaj != "'W'")
                tekst_policzenia = tekst_policzenia.Replace("mw.status", "-1");

            PgSqlCommand cmd_policz = new PgSqlCommand(tekst_policzenia, conn);
            int ile_rekordow = 0;
            decimal kwota_suma, kwota_w_pln_suma, vat_w_pln_suma;
            kwota_suma = kwota_w_pln_suma = vat_w_pln_suma = 0;

            try
            {
                // Totals are computed only for a fixed contractor outside X lists, and only when a
                // start date or a remarks filter narrows the set; otherwise ZLICZ carries zeros.
                // Each parameter is bound only under the same condition that put its placeholder
                // into the filter.
                if (!rodzaj.Contains('X') && kontr_id != 0)
                {
                    if (kontr_id == 0 || data_od != DateTime.MinValue || filtr_uwagi != "")
                    {
                        if (data_od != DateTime.MinValue && data_do != DateTime.MinValue)
                        {
                            cmd_policz.Parameters.AddWithValue("dataod", data_od);
                            cmd_policz.Parameters.AddWithValue("datado", data_do);
                        }
                        if (filtr_uwagi != "")
                            cmd_policz.Parameters.AddWithValue("filtr_uwagi", "%" + filtr_uwagi.ToLower() + "%");

                        cmd_policz.Parameters.AddWithValue("kontr_id", kontr_id);
                        PgSqlDataReader dr = cmd_policz.ExecuteReader();
                        if (dr.HasRows)
                        {
                            dr.Read();
                            // Sums are read only when rows exist, since SQL sums over zero rows
                            // are NULL.
                            ile_rekordow = (int)dr.GetDecimal(0);
                            if (ile_rekordow > 0)
                            {
                                kwota_suma = dr.GetDecimal(1);
                                kwota_w_pln_suma = dr.GetDecimal(2);
                                vat_w_pln_suma = dr.GetDecimal(3);
                            }
                        }
                        dr.Close();
                    }
                }

                // Query building ends here; from this point errors are caught, logged and the
                // records built so far are returned.
                tekst_polecenia = SkorygujZapytanie(rodzaj, tekst_polecenia);
                if (rodzaj != "'W'")
                    tekst_polecenia = tekst_polecenia.Replace("mw.status", "-1");


                PgSqlCommand cmd  = new PgSqlCommand(tekst_polecenia, conn);
                PgSqlDataReader dr_kontr = null;
                string skrot_kontrahenta = "", nazwaKontrahenta = "";
                char rodzaj_termin_platnosci = 'L';
                int miesiac_platnosci = 0, dzien_platnosci = 0, termin_platnosci = 0;
                string trasa_kod_kontr = "", fiks_kontr = "";
                string nr_wal_kontr = "", rodzaj_kraj_kontr = "K";
                decimal minLogistyczne = 0;
                string priorytetKotrahenta = "";

                // With a fixed contractor its data is read once before the loop. On this path
                // trasa_kod feeds the trasaKontrahenta field of every record and minLogistyczne
                // keeps its initial 0, while the per-row path below defaults it to 1.
                if (kontr_id != 0)
                {
                    cmd.Parameters.AddWithValue("kontr_id", kontr_id);
                    cmd_kontr.Parameters["kid"].Value = kontr_id;
                    dr_kontr = cmd_kontr.ExecuteReader();
                    dr_kontr.Read();

                    // The payment-term kind needs a non-empty value and the numeric fields must
                    // parse; a NULL becomes an empty string and makes Int32.Parse throw.
                    rodzaj_termin_platnosci = dr_kontr.GetValue(dr_kontr.GetOrdinal("rodzaj_terminu_platnosci")).ToString()[0];
                    miesiac_platnosci = Int32.Parse(dr_kontr.GetValue(dr_kontr.GetOrdinal("miesiac_platnosci")).ToString());
                    dzien_platnosci = Int32.Parse(dr_kontr.GetValue(dr_kontr.GetOrdinal("dzien_platnosci")).ToString());
                    termin_platnosci = Int32.Parse(dr_kontr.GetValue(dr_kontr.GetOrdinal("termin_platnosci")).ToString());
                    nr_wal_kontr = dr_kontr.GetValue(dr_kontr.GetOrdinal("nr_waluty")).ToString();
                    rodzaj_kraj_kontr = dr_kontr.GetValue(dr_kontr.GetOrdinal("rodzaj_kraj")).ToString();

                    priorytetKotrahenta = "";
                    if (!dr_kontr.IsDBNull(dr_kontr.GetOrdinal("priorytet")))
                        priorytetKotrahenta = dr_kontr.GetString(dr_kontr.GetOrdinal("priorytet"));

                    trasa_kod_kontr = "";
                    if (!dr_kontr.IsDBNull(dr_kontr.GetOrdinal("trasa_kod")))
                        trasa_kod_kontr = dr_kontr.GetString(dr_kontr.GetOrdinal("trasa_kod"));

                    dr_kontr.Close();
                }
                // Bound only under the same condition that added the keyset clause.
                if (dok_id != -1 && sort_kontr == 0)
                    cmd.Parameters.AddWithValue("dok_id", dok_id);

                if (data_od != DateTime.MinValue && data_do != DateTime.MinValue)
                {
                    cmd.Parameters.AddWithValue("dataod", data_od);
                    cmd.Parameters.AddWithValue("datado", data_do);
                }
                if (filtr_uwagi != "")
                    cmd.Parameters.AddWithValue("filtr_uwagi", "%" + filtr_uwagi.ToLower() + "%");
                // Contractor-sorted mode binds dok_id as :rn; the loop reads an rn column from
                // each row in that mode.
                if (sort_kontr > 0)
                    cmd.Parameters.AddWithValue("rn", dok_id);

                string ip = "";
                int licznik = 0;

                DataSet ds = new DataSet();
                // All rows are buffered first, so no reader from the main query is open while the
                // loop runs its own commands on the same connection.
                new PgSqlDataAdapter(cmd).Fill(ds);
                // Takes the newest queue entry for a document, by highest kk_id.
                string zapytanie_o_ksef = @"select status, komunikat from kolejka_ksef where doksp_id=:dsid order by kk_id desc limit 1";
                foreach (DataRow dr2 in ds.Tables[0].Rows)
                {
                    string ksef_blad = "";
                    // Only plain F or K lists without a KSeF number look at the queue; a last
                    // entry with status B puts its message in ksef_blad, which is later shown in
                    // the KSeF number field.
                    if (rodzaj == "'F'" || rodzaj == "'K'")
                    {
                        if (String.IsNullOrEmpty(dr2["numerksef"].ToString()))
                        {
                            using (PgSqlCommand cmd_ksef = new PgSqlCommand(zapytanie_o_ksef, conn))
                            {
                                cmd_ksef.Parameters.Add("dsid", (object)dr2["dok_id"].ToInt());
                                using (var dr_ksef = cmd_ksef.ExecuteReader())
                                {
                                    if (dr_ksef.HasRows)
                                    {
                                        dr_ksef.Read();
                                        if (dr_ksef.GetValue("status")?.ToString() == "B")
                                            ksef_blad = dr_ksef.GetValue("komunikat")?.ToString();
                                    }
                                }
                            }
                        }
                    }

                    ip = dr2["numer"].ToString();
                    string docelowo_dok = dr2["docelowo"].ToString();
                    string rodzaj_dokumentu = dr2["rodzaj"].ToString();
                    string docelowo_flaga = dr2["dok_sprzedazy_fgn"].ToString();
                    // For W documents with target M on the issued list, the three flag characters
                    // match the docelowo pairs 'F','M', 'G','M' and 'N','M' at positions 0, 1 and
                    // 2; a row whose flag for the requested pair is T is skipped, and "TTT" is
                    // skipped for any pair.
                    if (docelowo_flaga.Length > 0)
                    {
                        if (rodzaj_dokumentu == "W" && docelowo_dok == "M" && czy_z_listy_wystawionych && docelowo == "'F','M'" && docelowo_flaga[0] == 'T')
                            continue;
                        if (rodzaj_dokumentu == "W" && docelowo_dok == "M" && czy_z_listy_wystawionych && docelowo == "'G','M'" && docelowo_flaga[1] == 'T')
                            continue;
                        if (rodzaj_dokumentu == "W" && docelowo_dok == "M" && czy_z_listy_wystawionych && docelowo == "'N','M'" && docelowo_flaga[2] == 'T')
                            continue;
                        if (rodzaj_dokumentu == "W" && docelowo_dok == "M" && czy_z_listy_wystawionych && docelowo_flaga == "TTT")
                            continue;
                    }

                    // Except in X lists, a row whose number was already emitted is skipped, so
                    // only the first row per number in query order is kept.
                    if (rodzaj_dokumentu != "X")
                    {
                        if (lista_numerow.ContainsKey(ip))
                            continue;
                        else
                            lista_numerow[ip] = 0;
                    }

                    // An empty flag field becomes "0" so the int.Parse calls on znacznik further
                    // down succeed.
                    string znacznik = dr2["znacznik"].ToString();
                    if (znacznik == "")
                        znacznik = "0";

                    int iloscZlozonych = 0, iloscOczekujacych = 0;

                    // Example: znacznik 1032 has bits 8 and 1024 set; a czyRW list keeps it, while
                    // other X lists drop it because bit 8 is set. A czyKFSzablon list also drops
                    // rows lacking bit 1024.
                    if (rodzaj == "'X'")
                    {
                        int znacznik_int = int.Parse(znacznik);
                        if (czyRW == true)
                        {
                            if ((znacznik_int & 8) == 0)
                                continue;
                        }
                        else
                        {
                            if ((znacznik_int & 8) == 8
                                || (czyKFSzablon == true && ((znacznik_int & 1024) == 0)))
                            //wykazy zbiorcze PZ specjalne
                            {
                                continue;
                            }
                        }

                        // These counts come from the contractor/X template, which counts pozycja
                        // rows by doksp_id and by id_powiazanej; other lists emit 0.
                        iloscZlozonych = dr2["iloscZlozonych"].ToInt();
                        iloscOczekujacych = dr2["iloscOczekujacych"].ToInt();
                    }

                    string nrDokumentuKSEF = "";
                    // A stored KSeF number wins; otherwise the queue error message, if any, fills
                    // the same field.
                    if (rodzaj.ContainsAny("F|K|D|Z"))
                    {
                        if (!dr2.IsNull("numerksef"))
                            nrDokumentuKSEF = dr2["numerksef"].ToString();
                        else if (!String.IsNullOrEmpty(ksef_blad))
                            nrDokumentuKSEF = ksef_blad;
                    }


                    licznik++;
                    dr2["data_wystawienia"].ToString();
                    // The date goes into the record as DateTime ticks.
                    DateTime data_wystawienia = DateTime.Parse(dr2["data_wystawienia"].ToString());

                    string nowe_opcjonalnie = "";
                    // Without a contractor filter every row resolves its own contractor; the
                    // fields are reset first so rows with no contractor get empty values and
                    // minLogistyczne 1.
                    if (kontr_id == 0)
                    {
                        skrot_kontrahenta = "";
                        nazwaKontrahenta = "";
                        trasa_kod_kontr = "";
                        fiks_kontr = "";
                        nr_wal_kontr = "";
                        minLogistyczne = 1;

                        int kont_id = 0;
                        if (!dr2.IsNull("kontr_id"))
                            kont_id = dr2["kontr_id"].ToInt();
                        if (kont_id > 0)
                        {
                            // On a cache miss all fields are read from kontrahent and stored; on a
                            // hit they are restored from the cached string.
                            if (!slownik.ContainsKey(kont_id))
                            {
                                cmd_kontr.Parameters["kid"].Value = kont_id;
                                dr_kontr = cmd_kontr.ExecuteReader();
                                dr_kontr.Read();
                                skrot_kontrahenta = dr_kontr["skrot"].ToString();
                                nazwaKontrahenta = dr_kontr["nazwa"].ToString();
                                rodzaj_termin_platnosci = dr_kontr.GetValue(dr_kontr.GetOrdinal("rodzaj_terminu_platnosci")).ToString()[0];
                                miesiac_platnosci = Int32.Parse(dr_kontr.GetValue(dr_kontr.GetOrdinal("miesiac_platnosci")).ToString());
                                dzien_platnosci = Int32.Parse(dr_kontr.GetValue(dr_kontr.GetOrdinal("dzien_platnosci")).ToString());
                                termin_platnosci = Int32.Parse(dr_kontr.GetValue(dr_kontr.GetOrdinal("termin_platnosci")).ToString());
                                nr_wal_kontr = dr_kontr.GetValue(dr_kontr.GetOrdinal("nr_waluty")).ToString();
                                rodzaj_kraj_kontr = dr_kontr.GetValue(dr_kontr.GetOrdinal("rodzaj_kraj")).ToString();
                                fiks_kontr = dr_kontr.GetValue(dr_kontr.GetOrdinal("fiks")).ToString();
                                minLogistyczne = decimal.Parse(dr_kontr.GetValue(dr_kontr.GetOrdinal("min_logistyczne")).ToString());

                                priorytetKotrahenta = "";
                                if (!dr_kontr.IsDBNull(dr_kontr.GetOrdinal("priorytet")))
                                    priorytetKotrahenta = dr_kontr.GetString(dr_kontr.GetOrdinal("priorytet"));

                                trasa_kod_kontr = "";
                                if (!dr_kontr.IsDBNull(dr_kontr.GetOrdinal("trasa_kod")))
                                    trasa_kod_kontr = dr_kontr.GetString(dr_kontr.GetOrdinal("trasa_kod"));

                                dr_kontr.Close();
                                // The array order here defines the cache layout read back by index
                                // below; both must change together.
                                slownik[kont_id] = ZbudujStringDoListy(new string[]{skrot_kontrahenta, rodzaj_termin_platnosci.ToString(),
                                                miesiac_platnosci.ToString(), dzien_platnosci.ToString(), termin_platnosci.ToString(),
                                                priorytetKotrahenta,trasa_kod_kontr,nr_wal_kontr,fiks_kontr,rodzaj_kraj_kontr,nazwaKontrahenta,
                                minLogistyczne.ToString()});
                            }
                            else
                            {
                                // Indexes 0 to 11 follow the order used when the entry was stored.
                                string[] parametry_kontr = slownik[kont_id].Split('|');
                                skrot_kontrahenta = parametry_kontr[0];
                                rodzaj_termin_platnosci = parametry_kontr[1][0];
                                miesiac_platnosci = int.Parse(parametry_kontr[2]);
                                dzien_platnosci = int.Parse(parametry_kontr[3]);
                                termin_platnosci = int.Parse(parametry_kontr[4]);
                                priorytetKotrahenta = parametry_kontr[5];
                                trasa_kod_kontr = parametry_kontr[6];
                                nr_wal_kontr = parametry_kontr[7];
                                fiks_kontr = parametry_kontr[8];
                                rodzaj_kraj_kontr = parametry_kontr[9];
                                nazwaKontrahenta = parametry_kontr[10];
                                minLogistyczne = decimal.Parse(parametry_kontr[11]);
                            }
                        }
                        // Nine contractor fields, appended to the record after the {<->} marker.
                        nowe_opcjonalnie = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}",
                                        skrot_kontrahenta, kont_id, trasa_kod_kontr, nr_wal_kontr,
                                        fiks_kontr, rodzaj_kraj_kontr, priorytetKotrahenta, nazwaKontrahenta, minLogistyczne);
                    }

                    DateTime termin_platnosci_date;
                    if (!dr2.IsNull("termin_platnosci"))
                    {
                        termin_platnosci_date = DateTime.Parse(dr2["termin_platnosci"].ToString());
                        // Year 1900 is treated as no due date and becomes MinValue, so the record
                        // carries 0 ticks.
                        if (termin_platnosci_date.Year == 1900)
                            termin_platnosci_date = DateTime.MinValue;
                    }
                    else
                        termin_platnosci_date = DateTime.MinValue;

                    string dok_docelowy = "";
                    string dok_zrodlowy = "";
                    if (!dr2.IsNull("nr_dok_powiazanego"))
                        dok_zrodlowy = dr2["nr_dok_powiazanego"].ToString();

                    int wersja = 0;
                    if (!dr2.IsNull("edycja_id"))
                        wersja = int.Parse(dr2["edycja_id"].ToString());

                    decimal kwota_netto = decimal.Parse(dr2["netto"].ToString());
                    decimal kwota_vat = decimal.Parse(dr2["vat"].ToString());

                    decimal kwota_netto_pln, kwota_vat_pln;
                    kwota_netto_pln = kwota_vat_pln = 0;
                    // Only the '@' template selects netto_pln and vat_pln; other lists emit 0 for
                    // both.
                    if (rodzaj.IndexOf('@') != -1)
                    {
                        kwota_netto_pln = decimal.Parse(dr2["netto_pln"].ToString());
                        kwota_vat_pln = decimal.Parse(dr2["vat_pln"].ToString());
                    }

                    int id_powiazanego = 0;
                    if (!dr2.IsNull("id_powiazanego"))
                        id_powiazanego = int.Parse(dr2["id_powiazanego"].ToString());

                    // For documents whose rodzaj contains F and whose znacznik has bit 2 set, net
                    // and VAT are taken from the linked document id_powiazanego instead of the row
                    // itself.
                    if ((int.Parse(znacznik) & 2) == 2 && rodzaj.IndexOf("F") != -1)
                    {
                        PgSqlCommand cmdp = new PgSqlCommand("select netto, vat from dokument_sp where doksp_id=" + id_powiazanego.ToString(), conn);
                        PgSqlDataReader drtemp = cmdp.ExecuteReader();
                        drtemp.Read();
                        kwota_netto = drtemp["netto"].ToDecimal();
                        kwota_vat = drtemp["vat"].ToDecimal();
                        drtemp.Close();
                    }

                    string nr_dok_klienta = "";
                    if (!dr2.IsNull("nr_fakt_dostawcy"))
                        nr_dok_klienta = dr2["nr_fakt_dostawcy"].ToString();

                    // Decimal commas are turned into dots here and in the other amount fields, so
                    // the record holds dot-separated numbers whatever the culture.
                    string skonto_kontr = "0";
                    if (!dr2.IsNull("skonto"))
                        skonto_kontr = dr2["skonto"].ToString().Replace(',', '.');

                    string kolejnosc_count = "0";
                    if (sort_kontr != 0)
                        kolejnosc_count = dr2["rn"].ToString();

                    string nrWatuty = dr2["nr_waluty"].ToString();

                    string ilosc_powiazanych = "0";
                    // marza and narzut are emitted as two-decimal strings through the custom
                    // pattern, "0" when NULL.
                    if (!dr2.IsNull("marza"))
                        ilosc_powiazanych = dr2["marza"].ToDecimal().ToString("# ##0.00");

                    string pflat = "0";
                    if (!dr2.IsNull("narzut"))
                        pflat = dr2["narzut"].ToDecimal().ToString("# ##0.00");

                    string trasaKontrahenta = trasa_kod_kontr;
                    string trasa_dok = "";

                    if (rodzaj.ContainsAny(string.Format("{0}|{1}", 'W', 'X')))
                        trasa_dok = dr2["trasa_odbior"].ToString();

                    // Pipes in remarks become underscores, as the record fields are split back on
                    // "|" elsewhere in this method.
                    string uwagi = dr2["uwagi"].ToString().Replace("|", "_");
                    if (dok_docelowy != "")
                    {
                        if (uwagi != "")
                            uwagi += "; ";
                        uwagi += dok_docelowy;
                    }
                    string rodzaj_zb = "W";
                    if (rodzaj == "@")
                        rodzaj_zb = dr2["rodzaj_zb"].ToString();

                    string nr_spl_kontr_dok = "0";
                    if (!dr2.IsNull("nr_sposobu_platnosci"))
                        nr_spl_kontr_dok = dr2["nr_sposobu_platnosci"].ToString();

                    string dok_fgn_utworzyl = "0";
                    if (!dr2.IsNull("utworzyl_id"))
                        dok_fgn_utworzyl = dr2["utworzyl_id"].ToString();

                    string kwota_pozostala = "0";
                    if (!dr2.IsNull("kwota_pozostala"))
                        kwota_pozostala = dr2["kwota_pozostala"].ToString();

                    string sprawdzona_mag_pm = "N";
                    string sprawdzona_mag = "N";
                    string sprawdzona_pm = "N";
                    // Check flags are read only for lists containing D and are emitted as two
                    // characters, mag then pm, e.g. "MS"; other lists get "NN".
                    if (rodzaj.Contains("D"))
                    {
                        if (!dr2.IsNull("sprawdzona_mag"))
                            sprawdzona_mag = dr2["sprawdzona_mag"].ToString();
                        if (!dr2.IsNull("sprawdzona_pm"))
                            sprawdzona_pm = dr2["sprawdzona_pm"].ToString();
                    }

                    sprawdzona_mag_pm = sprawdzona_mag + sprawdzona_pm;

                    string status_mag_wydanie = "-1";
                    if (!dr2.IsNull("status_mag_wydanie"))
                        status_mag_wydanie = dr2["status_mag_wydanie"].ToString();

                    string splaconaDla_FGN = "";
                    // Only the F|G|D|Z template yields splacona: for issued documents it is T when
                    // linked, N when nothing is paid, T when fully paid and C otherwise; e.g.
                    // value 100 with 40 paid gives C. Other statuses give an empty string.
                    if (rodzaj.ContainsAny("F|G") && ds.Tables[0].Columns.Contains("splacona"))
                        splaconaDla_FGN = dr2.IsNull("splacona") ? "" : dr2["splacona"].ToString();

                    // Stays null when the query has no externalid column.
                    var externalId = ds.Tables[0].Columns.Contains("externalid") ? (dr2.IsNull("externalid") ? null : dr2["externalId"].ToString()) : null;
                    // Field positions in this array form the record layout, with minLogistyczne
                    // last; any new field changes the positions after it.
                    string opis = ZbudujStringDoListy(new string[]{ip, data_wystawienia.Ticks.ToString(), kwota_netto.ToString().Replace(',', '.'), kwota_vat.ToString().Replace(',', '.'),
                                                   dr2["kurs"].ToString().Replace(',', '.'),termin_platnosci_date.Ticks.ToString(), dr2["status"].ToString(),
                                                   dr2["stan_wydrukowania"].ToString(),uwagi,dr2["iddokm"].ToString(),dr2["dok_id"].ToString(),
                                                   dr2["numer_korygowanej"].ToString(),nrWatuty,skonto_kontr,dok_zrodlowy,docelowo_dok,dr2["dok_sprzedazy"].ToString(),
                                                   znacznik, dr2["rodzaj"].ToString(),wersja.ToString(),id_powiazanego.ToString(),
                                                   dr2["nr_sposobu_platnosci"].ToString(),dr2["zafiskalizowany"].ToString(),nr_dok_klienta,
                                                   dr2["filia_id"].ToString(),ilosc_powiazanych,pflat,trasaKontrahenta,dr2["pochodzenie_korekty"].ToString(),
                                                   kwota_netto_pln.ToString().Replace(',', '.'),kwota_vat_pln.ToString().Replace(',', '.'),dr2["nr_magazynu"].ToString(),
                                                   rodzaj_zb, nr_spl_kontr_dok, dok_fgn_utworzyl, kwota_pozostala, sprawdzona_mag_pm, status_mag_wydanie,iloscZlozonych.ToString(),
                                                   iloscOczekujacych.ToString(), splaconaDla_FGN, kolejnosc_count, trasa_dok, externalId,nrDokumentuKSEF,
                                                   minLogistyczne.ToString()});
                    // The contractor part is present only in lists without a contractor filter.
                    if (nowe_opcjonalnie != "")
                        opis += "{<->}" + nowe_opcjonalnie;
                    // In contractor-sorted ascending mode rows are prepended, so the result comes
                    // out in reverse query order.
                    if (sort_kontr > 0 & gora_dol)
                        wynik.Insert(0, opis);
                    else
                        wynik.Add(opis);
                }
                // The summary is always the last record on success; the decimals here use the
                // current culture's format.
                string zlicz = "ZLICZ|" + ile_rekordow + "|" + kwota_suma + "|" + kwota_w_pln_suma + "|" + vat_w_pln_suma;
                wynik.Add(zlicz);
            }
            catch (Exception ex)
            {
                // The main query text is logged with the error, and the method still returns the
                // records gathered before the failure, without a ZLICZ record.
                SVLog log = new SVLog();
                log.ZapiszBlad("ZaladujDokumentySpMag", tekst_polecenia, ex);
            }
            // Only a connection opened by this method is closed; a passed one stays open for the
            // caller.
            if (conn_source == null)
                conn.Close();
            return wynik.ToArray();
        }
    }
}
