/*
 * Builds a receivables report from PostgreSQL. ZwrocWierzytelnosciRaport picks one of three SQL
 * texts that join documents (dokument_sp) to receivables (wierzytelnosc) and to their summed
 * repayments, adds optional filter fragments, and wraps the result in an outer filtered SELECT
 * ordered by due date. All values go as named parameters onto one shared command, including those
 * added by ZbudujListeRodzajow, so they must all be bound before the command executes. The result
 * is either the raw rows, with a payment-method correction pass, or rows fed to
 * WierzytelnosciAgregacja along with the main-branch contractor dictionary from
 * ZwrocSlownikKontrahentowGlownych, read over the same open connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls;
using SelroTro.MotoDB.RODO;
using SelroTro.Ogolne;
using System.Text;
using SelroTro.MotoDB;

namespace SelroTro.MotoDB
{
    public partial class SVRaport : SVDBManager
    {
        /// <summary>
        /// Sentinel values switch filters off: DateTime.MinValue for dataOd and terminPlat; 0 for
        /// kontr_id, nr_obslugi and sposob_plat; -1 for both overdue-day bounds; a null array or a
        /// first element of 0 or less for filia; null or empty for dokspId and rodzaj. dataDo is
        /// only read when dataOd is set. dzien is only read when opcjaSplacenia is none of the four
        /// options named below.
        /// </summary>
        public DataTable ZwrocWierzytelnosciRaport(DateTime dataOd, DateTime dataDo, DateTime terminPlat, int kontr_id,
            MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia opcjaSplacenia, 
            int[] filia, string rodzaj, bool aktywni_wszyscy, int nr_obslugi, string fiks, bool wgDatySplaty,
            int sposob_plat, DateTime dzien, string dokspId,
            MotoCls.WierzytelnosciAgregacja.RodzajAgregacji parametrAgregacji, bool wszystkieFilieKontrahenta,
            int iloscDniPrzeterminowanychOd, int iloscDniPrzeterminowanychDo)
        {
            var ds = new DataSet();
            // sql holds the inner query. The other strings are WHERE fragments that stay empty
            // unless their filter is on, so they can always be appended to the inner query's
            // WHERE.
            string sql = "",
                sqlAktywni = "",
                sqlObsluga = "",
                sqlFilie = "",
                krajowe = "";

            // The connection is disposed at the end of this block. It serves the main query, the
            // cash-register lookups and the contractor dictionary query.
            using (var pg = GetConnectionPostG())
            {
                // Every named parameter used anywhere in the final text, in the inner fragments,
                // the type list or the outer WHERE, is bound on this one command.
                var cmd = new PgSqlCommand();
                cmd.Connection = pg;

                // Only the first element is checked. For example, {0, 3} applies no branch filter
                // at all, while {3, 0} passes the whole array on.
                if (filia != null && filia[0] > 0)
                {
                    string folder = ConcatBranchesIdsFor(filia);
                    sqlFilie = string.Format(" AND sp.filia_id in ({0}) ", folder);
                }
                // When true, only contractors flagged aktywny='T' are kept. When false, no
                // activity filter is applied.
                if (aktywni_wszyscy)
                    sqlAktywni = " AND k.aktywny='T' ";
                if (nr_obslugi != 0)
                {
                    sqlObsluga = " AND k.nr_obslugi= :nrobslugi ";
                    cmd.Parameters.AddWithValue("nrobslugi", nr_obslugi);
                }

                if (sposob_plat != 0)
                {
                    krajowe = " AND sp.nr_sposobu_platnosci = :nr_sposobu_platnosci ";
                    cmd.Parameters.AddWithValue("nr_sposobu_platnosci", sposob_plat);
                }

                var sqlDokspIds = string.Empty;
                // Each comma-separated id is trimmed and parsed as long. Unparsable parts are
                // dropped and the rest are printed back as numbers, so only digits are inlined.
                // Example: "12, x,7" becomes "12,7".
                if (!string.IsNullOrEmpty(dokspId))
                {
                    var idsDoksp = new List<string>();
                    foreach (var idTekst in dokspId.Split(','))
                    {
                        long idDoksp;
                        if (long.TryParse(idTekst.Trim(), out idDoksp))
                            idsDoksp.Add(idDoksp.ToString());
                    }
                    sqlDokspIds = $" and sp.doksp_id in ({string.Join(",", idsDoksp)}) ";
                }

                // Its result is inlined into w.typ IN (...), so it runs before the SQL text is
                // built. It may also add rodzajN parameters to cmd.
                var sqlRodzaje = ZbudujListeRodzajow(rodzaj, cmd);

                // All three SQL texts keep the same 32 columns in the same order. The aggregation
                // branch below reads them by ordinal (4 is wartosc_pln, 21 splacona_pln, 29
                // kurs_sp, 30 and 31 the receivable's values). In each text, wsp sums repayment
                // rows whose STATUS is not 'S' per wierz_id. The comma join plus sp.doksp_id =
                // w.doksp_id yields one row per receivable together with its document.
                if (opcjaSplacenia == MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.WSZYSTKIE || opcjaSplacenia == MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.NIEPRZETERMINOWANE)
                {

                    // This text reports the current state. splacona_kwota and splacona_pln fall
                    // back to the full receivable value when the stored paid amount is 0.
                    // splacona_wart is recomputed from the repayments; with w.wartosc 100, no wsp
                    // row gives the stored w.splacona, a sum of 40 gives 'C', 100 gives 'T', and
                    // 120 or -100 gives 'N'. data_splaty prefers the latest repayment date over
                    // the receivable's own.
                    sql = " SELECT " +
                        "\t\t\t\t\t\t\t\t\tcoalesce(w.kontr_id,0) kontr_id, " +
                        "\t\t\t\t\t\t\t\t\tsp.termin_platnosci, " +
                        "\t\t\t\t\t\t\t\t\tsp.data_wystawienia, " +
                        "\t\t\t\t\t\t\t\t\tsp.numer,\r\n" +
                        "\t\t\t\t\t\t\t\t\tround((coalesce(sp.netto, 0) + coalesce(sp.vat, 0)) * coalesce(sp.kurs,0),2)  as wartosc_pln," +
                        "\t\t\t\t\t\t\t\t\tsp.netto,\t\t\t\t\t\t\t\t\t" +
                        "\t\t\t\t\t\t\t\t\tsp.vat, " +
                        "\t\t\t\t\t\t\t\t\tcase when w.splacona_kwota = 0 then w.wartosc else w.splacona_kwota end splacona_kwota ," +
                        "\t\t\t\t\t\t\t\t\tCASE " +
                        "\t\t\t\t\t\t\t\t\t\tWHEN wsp.wartosc IS NULL THEN w.splacona\r\n" +
                        "\t\t\t\t\t\t\t\t\t\tWHEN ABS(wsp.wartosc) < ABS(w.wartosc) THEN 'C'\r\n" +
                        "\t\t\t\t\t\t\t\t\t\tWHEN wsp.wartosc = w.wartosc THEN 'T'" +
                        "\t\t\t\t\t\t\t\t\t\tELSE 'N' END as splacona_wart, " +
                        "\t\t\t\t\t\t\t\t\tw.splacona as splacona_zn," +
                        "\t\t\t\t\t\t\t\t\tsw.symbol symbol_wal, " +
                        "\t\t\t\t\t\t\t\t\treplace(sp.uwagi,chr(13),' ') uwagi," +
                        "\t\t\t\t\t\t\t\t\t " +
                        "\t\t\t\t\t\t\t\t\tsp.nr_fakt_dostawcy, " +
                        "\t\t\t\t\t\t\t\t\tcoalesce(k.skrot, 'Paragon') skrot_kontr, " +
                        "\t\t\t\t\t\t\t\t\tk.fiks, " +
                        "\t\t\t\t\t\t\t\t\tsf.nazwa faktor, " +
                        "\t\t\t\t\t\t\t\t\t u.skrot obsluga, " +
                        "\t\t\t\t\t\t\t\t\t s.nazwa sposob_platnosci, " +
                        "\t\t\t\t\t\t\t\t\t k.trasa_kod, " +                               
                        "\t\t\t\t\t\t\t\t\tcoalesce(wsp.data_splaty, w.data_splaty) AS data_splaty, " +
                        "\t\t\t\t\t\t\t\t\tsp.rodzaj AS sp_rodzaj, " +
                        "\t\t\t\t\t\t\t\t\tcase when w.splacona_kwota_pln = 0 then w.wartoscpln else splacona_kwota_pln end AS splacona_pln, " +
                        "\t\t\t\t\t\t\t\t\tw.import, " +
                        "\t\t\t\t\t\t\t\t\tk.NIP, " +
                        "\t\t\t\t\t\t\t\t\tu.nazwisko_imie obsluga_naz,\r\n" +
                        "\t\t\t\t\t\t\t\t\tsp.rodzaj, " +
                        "\t\t\t\t\t\t\t\t\tsp.doksp_id, " +
                        "\t\t\t\t\t\t\t\t\tsp.nr_sposobu_platnosci,\r\n" +
                        "\t\t\t\t\t\t\t\t\tw.wierz_id,\r\n" +
                        "\t\t\t\t\t\t\t\t\tsp.kurs as kurs_sp,\r\n" +
                        "\t\t\t\t\t\t\t\t\tw.wartosc as wartosc_wierz,\r\n" +
                        "\t\t\t\t\t\t\t\t\tw.wartoscpln as wartoscpln_wierz\r\n" +
                        "\t\t\t\t\t\t\t\tFROM dokument_sp sp" +
                        "\t\t\t\t\t\t\t\t\t\tleft outer join " + RodoDataSources.Contractors + " k on k.kontr_id = sp.kontr_id " +
                        "\t\t\t\t\t\t\t\t\t\tleft outer join s_waluta sw on sw.nr_waluty = sp.nr_waluty " +
                        "\t\t\t\t\t\t\t\t\t\tleft outer join s_sposob_platnosci s on s.nr_sposobu_platnosci = sp.nr_sposobu_platnosci\r\n" +
                        "\t\t\t\t\t\t\t\t\t  left outer join s_faktor sf on sf.nr_faktora = sp.nr_faktora\r\n" +
                        "\t\t\t\t\t\t\t\t\t\tleft outer join uzytkownik u on u.uzyt_id = k.nr_obslugi, " +
                        "wierzytelnosc w left outer join\r\n" +
                        "\t\t\t\t\t\t\t\t\t(SELECT ws.wierz_id, sum(ws.wartosc) AS wartosc,sum(ws.wartosc_pln) AS wartosc_pln, MAX(ws.data_splaty) AS data_splaty " +
                        "\t\t\t\t\t\t\t\t\t\t\tFROM wierzytelnosc_splata ws WHERE WS.STATUS <> 'S' GROUP BY wierz_id) wsp on wsp.wierz_id = w.wierz_id\r\n" +
                        "\t\t\t\t\t\t\t\tWHERE " +
                        "\t\t\t\t\t\t\t\t\tw.typ in (" + sqlRodzaje + ")\r\n" +
                        "\t\t\t\t\t\t\t\t\tand sp.doksp_id = w.doksp_id " + sqlAktywni + sqlObsluga + sqlFilie + sqlDokspIds + krajowe;
                }
                else if (opcjaSplacenia == MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.NIESPLACONE || opcjaSplacenia == MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.SPLACONE_I_CZEsCIOWO)
                {
                    // Here the stored values are reported unchanged: splacona_wart is w.splacona,
                    // and a paid amount of 0 is not replaced. data_splaty is NULL when there are
                    // no repayments. It is the receivable's own date when the repayments sum
                    // exactly to w.wartosc, and otherwise the latest repayment date.
                    sql = " SELECT " +
                    "\t\t\t\t\t\t\t\t\tcoalesce(w.kontr_id,0) kontr_id, " +
                    "\t\t\t\t\t\t\t\t\tsp.termin_platnosci, " +
                    "\t\t\t\t\t\t\t\t\tsp.data_wystawienia, " +
                    "\t\t\t\t\t\t\t\t\tsp.numer,\r\n" +
                    "\t\t\t\t\t\t\t\t\tround((coalesce(sp.netto, 0) + coalesce(sp.vat, 0)) * coalesce(sp.kurs,0),2)  as wartosc_pln," +
                    "\t\t\t\t\t\t\t\t\tsp.netto,\r\n" +
                    "\t\t\t\t\t\t\t\t\tsp.vat," +
                    "\t\t\t\t\t\t\t\t\tw.splacona_kwota," +
                    "\t\t\t\t\t\t\t\t\tw.splacona AS splacona_wart," +
                    "\t\t\t\t\t\t\t\t\tsplacona as splacona_zn," +
                    "\t\t\t\t\t\t\t\t\tsw.symbol symbol_wal, " +
                    "\t\t\t\t\t\t\t\t\treplace(sp.uwagi,chr(13),' ') uwagi," +
                    "\t\t\t\t\t\t\t\t\tsp.nr_fakt_dostawcy, " +
                    "\t\t\t\t\t\t\t\t\tcoalesce(k.skrot, 'Paragon') skrot_kontr, " +
                    "\t\t\t\t\t\t\t\t\tk.fiks, " +
                    "\t\t\t\t\t\t\t\t\tsf.nazwa faktor, " +
                    "\t\t\t\t\t\t\t\t\tu.skrot obsluga, " +
                    "\t\t\t\t\t\t\t\t\ts.nazwa sposob_platnosci, " +
                    "\t\t\t\t\t\t\t\t\tk.trasa_kod, " +
                    "\t\t\t\t\t\t\t\t\tCASE\r\n" +
                    "\t\t\t\t\t\t\t\t\t\tWHEN wsp.wartosc IS NULL THEN NULL\r\n" +
                    "\t\t\t\t\t\t\t\t\t\tWHEN wsp.wartosc = w.wartosc THEN w.data_splaty \r\n" +
                    "\t\t\t\t\t\t\t\t\t\tELSE wsp.data_splaty" +
                    "\t\t\t\t\t\t\t\t\tEND AS data_splaty, " +
                    "\t\t\t\t\t\t\t\t\tsp.rodzaj AS sp_rodzaj, " +
                    "\t\t\t\t\t\t\t\t\tw.splacona_kwota_pln splacona_pln, " +
                    "\t\t\t\t\t\t\t\t\tw.import, " +
                    "\t\t\t\t\t\t\t\t\tk.NIP, " +
                    "\t\t\t\t\t\t\t\t\tu.nazwisko_imie obsluga_naz,\r\n" +
                    "\t\t\t\t\t\t\t\t\tsp.rodzaj, " +
                    "\t\t\t\t\t\t\t\t\tsp.doksp_id, " +
                    "\t\t\t\t\t\t\t\t\tsp.nr_sposobu_platnosci,\r\n" +
                    "\t\t\t\t\t\t\t\t\tw.wierz_id,\r\n" +
                    "\t\t\t\t\t\t\t\t\tsp.kurs as kurs_sp,\r\n" +
                    "\t\t\t\t\t\t\t\t\tw.wartosc as wartosc_wierz,\r\n" +
                    "\t\t\t\t\t\t\t\t\tw.wartoscpln as wartoscpln_wierz\r\n" +
                    "\t\t\t\t\t\t\t\tFROM dokument_sp sp" +
                    "\t\t\t\t\t\t\t\t\t\tleft outer join " + RodoDataSources.Contractors + " k on k.kontr_id = sp.kontr_id " +
                    "\t\t\t\t\t\t\t\t\t\tleft outer join s_waluta sw on sw.nr_waluty = sp.nr_waluty " +
                    "\t\t\t\t\t\t\t\t\t\tleft outer join s_sposob_platnosci s on s.nr_sposobu_platnosci = sp.nr_sposobu_platnosci\r\n" +
                    "\t\t\t\t\t\t\t\t\t  left outer join s_faktor sf on sf.nr_faktora = sp.nr_faktora\r\n" +
                    "\t\t\t\t\t\t\t\t\t\tleft outer join uzytkownik u on u.uzyt_id = k.nr_obslugi,\r\n " +
                    "wierzytelnosc w left outer join\r\n" +
                    "\t\t\t\t\t\t\t\t\t(SELECT ws.wierz_id, sum(ws.wartosc) AS wartosc,sum(ws.wartosc_pln) AS wartosc_pln, MAX(ws.data_splaty) AS data_splaty " +
                    "\t\t\t\t\t\t\t\t\t\t\tFROM wierzytelnosc_splata ws WHERE WS.STATUS <> 'S' GROUP BY wierz_id) wsp on wsp.wierz_id = w.wierz_id\r\n" +
                    "\t\t\t\t\t\t\t\tWHERE " +
                    "\t\t\t\t\t\t\t\t\tw.typ in (" + sqlRodzaje + ")\r\n" +
                    "\t\t\t\t\t\t\t\t\tand sp.doksp_id = w.doksp_id " + sqlAktywni + sqlObsluga + sqlFilie + sqlDokspIds + krajowe;
                }
                else
                {
                    // This text reports the state as of :dzien: repayments after that day are left
                    // out of wsp, and documents issued after it are excluded. If the receivable's
                    // own payment date is later than dzien, splacona_kwota (and splacona_pln
                    // likewise) is the repayment sum up to dzien. Otherwise it is the full value
                    // when w.splacona is 'T', and that sum or 0 when it is not. Example: value 100
                    // marked 'T', paid after dzien, 30 repaid by dzien, gives 30.
                    sql = "SELECT " +
                        "\t\t\t\t\t\t\t\t\tcoalesce(w.kontr_id,0) kontr_id, " +
                        "\t\t\t\t\t\t\t\t\tsp.termin_platnosci, " +
                        "\t\t\t\t\t\t\t\t\tsp.data_wystawienia, " +
                        "\t\t\t\t\t\t\t\t\tsp.numer,\r\n" +
                        "\t\t\t\t\t\t\t\t\tround((coalesce(sp.netto, 0) + coalesce(sp.vat, 0)) * coalesce(sp.kurs,0),2)  as wartosc_pln," +
                        "\t\t\t\t\t\t\t\t\tsp.netto,\r\n" +
                        "\t\t\t\t\t\t\t\t\tsp.vat," +
                        "\t\t\t\t\t\t\t\t\tCASE WHEN date(w.data_splaty) > date(:dzien) THEN coalesce(wsp.wartosc,0) else case when w.splacona = 'T' then w.wartosc else coalesce(wsp.wartosc,0) end\r\n" +
                        "\t\t\t\t\t\t\t\t\tEND AS splacona_kwota," +
                        "" +
                        "\t\t\t\t\t\t\t\t\tCASE " +
                        "\t\t\t\t\t\t\t\t\t\tWHEN wsp.wartosc IS NULL then w.splacona " +
                        "\t\t\t\t\t\t\t\t\t\tWHEN ABS(wsp.wartosc) < ABS(w.wartosc) THEN 'C'\r\n" +
                        "\t\t\t\t\t\t\t\t\t\tWHEN wsp.wartosc = w.wartosc THEN 'T'" +
                        "\t\t\t\t\t\t\t\t\t\tELSE 'N'" +
                        "\t\t\t\t\t\t\t\t\tEND AS splacona_wart," +
                        "\t\t\t\t\t\t\t\t\tsplacona as splacona_zn," +
                        "\t\t\t\t\t\t\t\t\tsw.symbol symbol_wal, " +
                        "\t\t\t\t\t\t\t\t\treplace(sp.uwagi,chr(13),' ') uwagi," +
                        "\t\t\t\t\t\t\t\t\tsp.nr_fakt_dostawcy, " +
                        "\t\t\t\t\t\t\t\t\tcoalesce(k.skrot, 'Paragon') skrot_kontr, " +
                        "\t\t\t\t\t\t\t\t\tk.fiks, " +
                        "\t\t\t\t\t\t\t\t\tsf.nazwa faktor, " +
                        "\t\t\t\t\t\t\t\t\tu.skrot obsluga, " +
                        "\t\t\t\t\t\t\t\t\ts.nazwa sposob_platnosci, " +
                        "\t\t\t\t\t\t\t\t\tk.trasa_kod, " +
                        "\t\t\t\t\t\t\t\t\tCASE\r\n" +
                        "\t\t\t\t\t\t\t\t\t\tWHEN wsp.wartosc IS NULL AND w.splacona = 'T' THEN w.data_splaty \r\n" +
                        "\t\t\t\t\t\t\t\t\t\tWHEN wsp.wartosc = w.wartosc AND w.splacona = 'T' THEN w.data_splaty \r\n" +
                        "\t\t\t\t\t\t\t\t\t\tWHEN w.splacona = 'C' then wsp.data_splaty else null " +
                        "\t\t\t\t\t\t\t\t\tEND AS data_splaty, " +
                        "\t\t\t\t\t\t\t\t\tsp.rodzaj AS sp_rodzaj, " +
                        "" +
                        "\t\t\t\t\t\t\t\t\tCASE WHEN date(w.data_splaty) > date(:dzien) THEN coalesce(wsp.wartosc_pln,0) else case when w.splacona = 'T' then w.wartoscpln else coalesce(wsp.wartosc_pln,0) end\r\n" +
                        "\t\t\t\t\t\t\t\t\tEND AS splacona_pln, " +
                        "" +
                        "\t\t\t\t\t\t\t\t\tw.import, " +
                        "\t\t\t\t\t\t\t\t\tk.NIP, " +
                        "\t\t\t\t\t\t\t\t\tu.nazwisko_imie obsluga_naz,\r\n" +
                        "\t\t\t\t\t\t\t\t\tsp.rodzaj, " +
                        "\t\t\t\t\t\t\t\t\tsp.doksp_id, " +
                        "\t\t\t\t\t\t\t\t\tsp.nr_sposobu_platnosci,\r\n" +
                        "\t\t\t\t\t\t\t\t\tw.wierz_id,\r\n" +
                        "\t\t\t\t\t\t\t\t\tsp.kurs as kurs_sp,\r\n" +
                        "\t\t\t\t\t\t\t\t\tw.wartosc as wartosc_wierz,\r\n" +
                        "\t\t\t\t\t\t\t\t\tw.wartoscpln as wartoscpln_wierz\r\n" +
                        "\t\t\t\t\t\t\t\tFROM dokument_sp sp" +
                        "\t\t\t\t\t\t\t\t\t\tleft outer join " + RodoDataSources.Contractors + " k on k.kontr_id = sp.kontr_id " +
                        "\t\t\t\t\t\t\t\t\t\tleft outer join s_waluta sw on sw.nr_waluty = sp.nr_waluty " +
                        "\t\t\t\t\t\t\t\t\t\tleft outer join s_sposob_platnosci s on s.nr_sposobu_platnosci = sp.nr_sposobu_platnosci\r\n" +
                        "\t\t\t\t\t\t\t\t\t  left outer join s_faktor sf on sf.nr_faktora = sp.nr_faktora\r\n" +
                        "\t\t\t\t\t\t\t\t\t\tleft outer join uzytkownik u on u.uzyt_id = k.nr_obslugi,\r\n " +
                        "wierzytelnosc w left outer join\r\n" +
                        "\t\t\t\t\t\t\t\t\t(SELECT ws.wierz_id, sum(ws.wartosc) AS wartosc,sum(ws.wartosc_pln) AS wartosc_pln, MAX(ws.data_splaty) AS data_splaty " +
                        "\t\t\t\t\t\t\t\t\t\t\tFROM wierzytelnosc_splata ws WHERE WS.STATUS <> 'S' and date(ws.data_splaty) <= date(:dzien) GROUP BY wierz_id) wsp on wsp.wierz_id = w.wierz_id\r\n" +
                        "\t\t\t\t\t\t\t\tWHERE " +
                        "\t\t\t\t\t\t\t\t\tw.typ in (" + sqlRodzaje + ")\r\n" +
                        "\t\t\t\t\t\t\t\t\tand sp.doksp_id = w.doksp_id \r\n" +
                        "\t\t\t\t\t\t\t\t\tAND date(sp.data_wystawienia) <= date(:dzien)" + sqlAktywni + sqlObsluga + sqlFilie + sqlDokspIds + krajowe;
                }

                // These conditions use column aliases of the inner query (splacona_wart,
                // data_splaty, fiks and others). PostgreSQL cannot use those aliases in the WHERE
                // of the same SELECT, so the conditions are applied in an outer SELECT that wraps
                // it.
                var listWhere = new List<string>();
                // Option mapping on splacona_wart: WSZYSTKIE keeps 'T' only, NIESPLACONE keeps 'C'
                // and 'N', and NIEPRZETERMINOWANE and SPLACONE_I_CZEsCIOWO keep 'T' and 'C'.
                if (opcjaSplacenia == MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.WSZYSTKIE)
                {
                    listWhere.Add("splacona_wart = 'T'");
                }
                else if (opcjaSplacenia == MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.NIESPLACONE)
                {
                    listWhere.Add("splacona_wart in ('C', 'N')");
                }
                else if (opcjaSplacenia == MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.NIEPRZETERMINOWANE)
                {
                    listWhere.Add("splacona_wart in ('T', 'C')");
                }
                else if (opcjaSplacenia == MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.SPLACONE_I_CZEsCIOWO)
                {
                    listWhere.Add("splacona_wart in ('T', 'C')");
                }
                else
                {
                    // This branch is reached for exactly the options that chose the third SQL
                    // text, the only one containing :dzien. So dzien is bound precisely when the
                    // text needs it.
                    cmd.Parameters.AddWithValue("dzien", dzien);
                }

                // With wgDatySplaty the range applies to data_splaty, and rows whose data_splaty
                // is NULL drop out. Otherwise it applies to data_wystawienia. Both ends are
                // inclusive. dataDo is not checked, so leaving it at MinValue while dataOd is set
                // matches nothing.
                if (dataOd != DateTime.MinValue)
                {
                    if (wgDatySplaty)
                        listWhere.Add("date(data_splaty) between :dataOd and :dataDo");
                    else
                        listWhere.Add("date(data_wystawienia) >= :dataOd and date(data_wystawienia) <= :dataDo");

                    cmd.Parameters.AddWithValue("dataOd", dataOd);
                    cmd.Parameters.AddWithValue("dataDo", dataDo);
                }

                // Keeps rows due on or before the given day, comparing dates only.
                if (terminPlat != DateTime.MinValue)
                {
                    listWhere.Add("date(termin_platnosci) <= :terminPlat");
                    cmd.Parameters.AddWithValue("terminPlat", terminPlat);
                }

                // Overdue days are today's date minus termin_platnosci, and only due dates before
                // today count. Example: a document due 10 days ago gives 10, which passes Od = 7
                // and Do = 14. A document due today or later never passes either bound.
                if (iloscDniPrzeterminowanychOd != -1)
                {
                    listWhere.Add(" (current_date::date - termin_platnosci::date) >= :iloscDniPrzeterminowanychOd  AND termin_platnosci < current_date");
                    cmd.Parameters.AddWithValue("iloscDniPrzeterminowanychOd", iloscDniPrzeterminowanychOd);
                }

                if (iloscDniPrzeterminowanychDo != -1)
                {
                    listWhere.Add(" (current_date::date - termin_platnosci::date) <= :iloscDniPrzeterminowanychDo  AND termin_platnosci < current_date");
                    cmd.Parameters.AddWithValue("iloscDniPrzeterminowanychDo", iloscDniPrzeterminowanychDo);
                }

                // With wszystkieFilieKontrahenta and a real fiks (not empty and not "-"), rows are
                // matched on fiks, so every contractor row sharing it is included. Otherwise only
                // the exact kontr_id is matched. Because of the inner coalesce, rows without a
                // contractor carry kontr_id 0.
                if (kontr_id != 0)
                {
                    if (!wszystkieFilieKontrahenta || string.IsNullOrEmpty(fiks) || fiks == "-")
                    {
                        listWhere.Add("kontr_id = :kid");
                        cmd.Parameters.AddWithValue("kid", kontr_id);
                    }
                    else
                    {
                        listWhere.Add("fiks = :fiks");
                        cmd.Parameters.AddWithValue("fiks", fiks);
                    }
                }

                // Conditions are joined with AND under a single WHERE. With no conditions, the
                // inner query runs without the wrapper.
                if (listWhere.Count > 0)
                {
                    sql = "SELECT * FROM (" + sql + ") aaa WHERE ";
                    for (int i = 0; i < listWhere.Count; i++)
                    {
                        if (i == 0)
                            sql += listWhere[i];
                        else
                            sql += " AND " + listWhere[i];
                    }
                }

                // Ordering is appended in both cases, so both output branches receive rows sorted
                // by due date.
                sql += " ORDER BY termin_platnosci ";
                cmd.CommandText = sql;

                if (parametrAgregacji == MotoCls.WierzytelnosciAgregacja.RodzajAgregacji.DOKUMENTOW)
                {
                    new PgSqlDataAdapter(cmd).Fill(ds);

                    // Only a negative sposob_plat skips this pass. For each row, the cash-register
                    // total for its document is looked up. SUM over no rows returns DBNull, whose
                    // ToString is empty, so those rows keep their payment method.
                    if (sposob_plat >= 0)
                    {
                        // przypisanie sposobu platnosci dla dokumentow splaconych mieszanie dla roznych form platnosci
                        var cmdP = new PgSqlCommand("select sum(wartosc) from kasa_pozycja where doksp_id=:dokid", pg);
                        cmdP.Parameters.Add("dokid", PgSqlType.Int);
                        var cmdGotowka = new PgSqlCommand(
                            "select nr_sposobu_platnosci, nazwa from s_sposob_platnosci where gotowka='T'", pg);
                        int nrGotowka = 0;
                        string nazwaGotowka = "";
                        // Only the first row with gotowka='T' is read. Its number and name become
                        // the cash method assigned below.
                        var drGotowka = cmdGotowka.ExecuteReader();
                        drGotowka.Read();
                        nrGotowka = (int)drGotowka.GetDecimal(0);
                        nazwaGotowka = drGotowka.GetString(1);
                        drGotowka.Close();
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            cmdP.Parameters["dokid"].Value = dr["doksp_id"];
                            object wynik = cmdP.ExecuteScalar();
                            if (wynik != null && wynik.ToString() != "")
                            {
                                var wartoscPoz = Convert.ToDecimal(wynik);
                                if (!dr.IsNull("splacona_kwota"))
                                {
                                    // Absolute values are compared, so the sign does not matter.
                                    // Example: splacona_kwota -150 with a register total of 150
                                    // marks the row as cash. A total of 100 also sets the cash
                                    // number but names the method "Mieszane".
                                    if (Math.Abs(Convert.ToDecimal(dr["splacona_kwota"])) == Math.Abs(wartoscPoz))
                                    {
                                        dr["nr_sposobu_platnosci"] = nrGotowka;
                                        dr["sposob_platnosci"] = nazwaGotowka;
                                    }
                                    else
                                    {
                                        dr["nr_sposobu_platnosci"] = nrGotowka;
                                        dr["sposob_platnosci"] = "Mieszane";
                                    }
                                }
                            }
                        }

                        // Marks the edits above as accepted, so the returned rows show no pending
                        // changes.
                        ds.AcceptChanges();
                    }

                    return ds.Tables[0];
                }
                else
                {

                    // The dictionary is keyed by fiks. It is built before the main reader opens,
                    // using the same connection.
                    Dictionary<string, MotoCls.WierzytelnosciAgregacja.KontrahentGlowny> listaKontrahentowGlownych = ZwrocSlownikKontrahentowGlownych(pg);
                    var agregacja = new MotoCls.WierzytelnosciAgregacja(parametrAgregacji, listaKontrahentowGlownych);

                    // Values are read by ordinal. Reordering or inserting columns in any of the
                    // three SQL texts changes what each variable receives.
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            int kontrId = DBExtensions.GetInt(dr, 0);
                            DateTime terminPlatnosci = dr.GetDateTime(1);
                            DateTime dataWystawienia = dr.GetDateTime(2);
                            string numer = dr.GetString(3);
                            decimal netto = dr.GetDecimal(5);
                            decimal vat = dr.GetDecimal(6);
                            // Ordinal 4 is wartosc_pln, round((netto + vat) * kurs, 2). Example:
                            // netto 100, vat 23, kurs 4.5 gives 553.50.
                            decimal kwota = dr.GetDecimal(4);

                            var splacona_kwota_pln = dr.GetDecimal(21);

                            string splacona = dr.GetString(8);
                            string splaconaZn = dr.IsDBNull(9) ? String.Empty : dr.GetString(9);

                            string walutaSymbol = dr.IsDBNull(10) ? String.Empty : dr.GetString(10);
                            string uwagi = dr.IsDBNull(11) ? String.Empty : dr.GetString(11);
                            string uwagifs = dr.IsDBNull(12) ? String.Empty : dr.GetString(12);
                            string nrFaktDost = dr.IsDBNull(12) ? String.Empty : dr.GetString(12);
                            string nazwaSkrot = dr.IsDBNull(13) ? "Brak" : dr.GetString(13);
                            string fiksKontr = dr.IsDBNull(14) ? String.Empty : dr.GetString(14);
                            string faktor = dr.IsDBNull(15) ? String.Empty : dr.GetString(15);
                            string obsluga = dr.IsDBNull(16) ? String.Empty : dr.GetString(16);
                            string sposobPlatnosci = dr.IsDBNull(17) ? String.Empty : dr.GetString(17);

                            DateTime dataSplaty = dr.IsDBNull(19) ? DateTime.MinValue : dr.GetDateTime(19);
                            var trasaKod = dr.IsDBNull(18) ? String.Empty : dr.GetString(18);


                            // Ordinal 29 is kurs_sp, and NULL is read as 0.
                            var kurs = dr.IsDBNull(29) ? 0 : dr.GetDecimal(29);
                            var importStatus = dr.GetString(22);
                            var nip = dr.IsDBNull(23) ? string.Empty : dr.GetString(23);

                            var obslugaNazw = dr.IsDBNull(24) ? String.Empty : dr.GetString(24);
                            var rodzajDok = dr.IsDBNull(25) ? String.Empty : dr.GetString(25);
                            var dokSpId = DBExtensions.GetInt(dr, 26);
                            var nrSposobuPlatnosci = DBExtensions.GetInt(dr, 27);

                            var kursSp = dr.IsDBNull(29) ? 0 : dr.GetDecimal(29);
                            var wartoscWierz = dr.GetDecimal(30);
                            var wartoscPlnWierz = dr.GetDecimal(31);

                            // Dates, the document number, remarks and the id fields are passed as
                            // DateTime.MinValue, empty strings, int.MinValue and decimal.MinValue.
                            // From the row, the aggregate receives contractor data (id, short
                            // name, fiks, NIP, handler), amounts, currency, status flags, payment
                            // method, rate, import status, document kind, supplier invoice number
                            // and the receivable's own values.
                            agregacja.DodajWierzytelnosc(
                                kontrId, DateTime.MinValue, DateTime.MinValue, String.Empty, netto, vat, kwota, splacona_kwota_pln,
                                splacona, splaconaZn, walutaSymbol, String.Empty, String.Empty, nrFaktDost, nazwaSkrot, fiksKontr, faktor,
                                obsluga, sposobPlatnosci, DateTime.MinValue, String.Empty, kurs, importStatus, nip, !string.IsNullOrEmpty(obslugaNazw) ? obslugaNazw : String.Empty, rodzajDok, int.MinValue, int.MinValue, int.MinValue, decimal.MinValue, wartoscWierz, wartoscPlnWierz);
                        }
                    }

                    // The returned table is whatever WierzytelnosciAgregacja builds from the rows
                    // added above, grouped according to parametrAgregacji.
                    return agregacja.ZwrocWierzytelnosciDaneZagregowane();
                }
            }
        }

        /// <summary>
        /// Returns the comma-separated contents for w.typ IN (...), or an empty string for null or
        /// empty input. Tokens that are neither quoted nor parse as long are dropped. Example:
        /// "'A', 5, 'B''C', x" gives ":rodzaj0,5,:rodzaj2" and binds rodzaj0 = A and rodzaj2 = B'C.
        /// </summary>
        private static string ZbudujListeRodzajow(string rodzaj, PgSqlCommand cmd)
        {
            var elementy = new List<string>();
            if (string.IsNullOrEmpty(rodzaj))
                return string.Empty;
            foreach (var element in rodzaj.Split(','))
            {
                var tekst = element.Trim();
                long liczba;
                // The parameter number is the current list length, so numeric entries advance it
                // too. Doubled quotes inside are unescaped. Because splitting is on commas, a
                // quoted value containing a comma falls into two unquoted pieces, and both are
                // dropped.
                if (tekst.Length >= 2 && tekst[0] == '\'' && tekst[tekst.Length - 1] == '\'')
                {
                    var nazwa = "rodzaj" + elementy.Count;
                    cmd.Parameters.AddWithValue(nazwa, tekst.Substring(1, tekst.Length - 2).Replace("''", "'"));
                    elementy.Add(":" + nazwa);
                }
                else if (long.TryParse(tekst, out liczba))
                {
                    elementy.Add(liczba.ToString());
                }
            }
            return string.Join(",", elementy);
        }

        /// <summary>
        /// Tworzy dictionary, w ktorym kluczem jest fiks, a wartoscia jest obiekt KontrahentGlowny dla danego fiksu, ktory zawiera
        /// podstawowe informacje na temat kontrahenta, w tym skrot i kontr_id.
        /// </summary>
        internal Dictionary<string, MotoCls.WierzytelnosciAgregacja.KontrahentGlowny> ZwrocSlownikKontrahentowGlownych(
            PgSqlConnection polaczenie)
        {
            // Only main-branch rows (filia_glowna = 'T') are read. A NULL fiks or nip comes back
            // as 'Brak', so contractors without a fiks share one key.
            string sql = string.Format(string.Format("SELECT " +
                                                        "\t\t\t\t\t\t\t\t\t\t  coalesce(k.fiks, 'Brak') fiks, k.skrot, k.kontr_id, k.nazwa, coalesce(k.nip, 'Brak') nip" +
                                                        "\t\t\t\t\t\t\t\t\t\tFROM " +
                                                        "\t\t\t\t\t\t\t\t\t\t  {0} k " +
                                                        "\t\t\t\t\t\t\t\t\t\tWHERE " +
                                                        "\t\t\t\t\t\t\t\t\t\t  {1} 1=1", RodoDataSources.Contractors,
                "filia_glowna = 'T' AND "
                ));

            // Entries are set through the indexer, so a later row with the same fiks replaces an
            // earlier one instead of throwing.
            Dictionary<string, MotoCls.WierzytelnosciAgregacja.KontrahentGlowny> listaKontrahentowGlownych =
                new Dictionary<string, MotoCls.WierzytelnosciAgregacja.KontrahentGlowny>();

            using (var cmdGlownyKontrahent = new PgSqlCommand(sql, polaczenie))
            {
                using (var drGlownyKontrahent = cmdGlownyKontrahent.ExecuteReader())
                {
                    while (drGlownyKontrahent.Read())
                    {
                        string fiksGlown = drGlownyKontrahent.GetString(0);
                        string skrotGlown = drGlownyKontrahent.GetString(1);
                        int kontrIdGlown = DBExtensions.GetInt(drGlownyKontrahent, 2);
                        string nazwaGlown = drGlownyKontrahent.GetString(3);
                        string nipGlown = drGlownyKontrahent.GetString(4);

                        // Every main-branch contractor without a fiks collapses into one 'Brak'
                        // entry with id 0 and all text fields 'Brak', so that shared entry carries
                        // no single contractor's data.
                        if (fiksGlown == "Brak")
                        {
                            listaKontrahentowGlownych[fiksGlown] = new MotoCls.WierzytelnosciAgregacja.KontrahentGlowny
                            {
                                Fiks = fiksGlown,
                                KontrId = 0,
                                Nip = "Brak",
                                Skrot = "Brak",
                                Nazwa = "Brak"
                            };
                        }
                        else
                        {
                            listaKontrahentowGlownych[fiksGlown] = new MotoCls.WierzytelnosciAgregacja.KontrahentGlowny
                            {
                                Fiks = fiksGlown,
                                KontrId = kontrIdGlown,
                                Nip = nipGlown,
                                Skrot = skrotGlown,
                                Nazwa = nazwaGlown
                            };
                        }
                    }
                }
            }
            // The dictionary is empty when no main-branch contractor exists.
            return listaKontrahentowGlownych;
        }
    }
}
