/*
 * Reads document positions, contractors, purchase documents, repayments and a receivables report
 * from PostgreSQL for export, and keeps a set of substitute records up to date. Each public method
 * opens its own connection through GetConnectionPostG, runs one or more SQL statements and returns
 * a DataTable, an array or a list of delimited strings, so no state is shared between calls. The
 * substitute path is the one place where order matters: the three writes run in a transaction
 * first, and both reads follow on the same connection. CheckDocumentWithMpp reads article ids
 * through a separate connection before it runs its own query.
 */
namespace SelroTro.MotoDB
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Devart.Data.PostgreSql;
    using static SelroTro.MotoCls.WierzytelnosciAgregacja;
    using SelroTro.Definicje;
    using SelroTro.MotoCls;

    public partial class SVImportEksport : SVDBManager
    {
        /// <summary>
        /// Returns one row per article kind, VAT rate, VAT label and sposob_przelicz for a single
        /// document. Documents whose rodzaj is not K or T take positions with status 'O' as they
        /// stand. Documents of rodzaj K or T take positions with status 'K' and sum the difference
        /// between the current and the previous quantity and price. Since a document has exactly
        /// one rodzaj, only one UNION branch can return rows for it.
        /// </summary>
        public DataTable EksportCDNOPtimaPozycje(int doksp_id)
        {
            DataTable dt = new DataTable();

            using (var postgresConnection = GetConnectionPostG())
            {
                // In the first branch, net is the price after the skonto percent, rounded to 2
                // places, times quantity, rounded again. For example, cena 10 with skonto 5 gives
                // 9.50, and with ilosc 3 gives 28.50. VAT uses the unrounded discounted price, so
                // at 23% it is 28.50 × 0.23 = 6.555, rounded to 6.56. The _sys columns multiply by
                // ds.kurs. Gross and gross-VAT come from the stored wartosc_brutto and
                // wartosc_vat. Article kinds other than 'U' are reported as 'T'.
                string sql1 =
                    @"SELECT
        rodzaj,
        procent_vat,
        oznaczenie_vat,
        sposob_przelicz,
        SUM(netto) NETTO,
        SUM(wartosc_vat) WARTOSC_VAT,
        SUM(netto_sys) netto_sys,
        SUM(wartosc_vat_sys) wartosc_vat_sys,
		SUM(wartosc_brutto_g) wartosc_brutto_g,
		SUM(wartosc_vat_g) wartosc_vat_g,
		SUM(wartosc_brutto_g_sys) wartosc_brutto_g_sys,
		SUM(wartosc_vat_g_sys) wartosc_vat_g_sys,
		SUM(zakup) wartosc_zakup
    FROM
        (
            SELECT
                    CASE
                        WHEN a.rodzaj <> 'U'
                        THEN 'T'
                        ELSE a.rodzaj
                    END rodzaj,
                    SVAT.PROCENT_VAT,
                    ROUND(p.ilosc   * round(p.cena*(1-ds.skonto/100),2),2) netto,
                    ROUND((p.ilosc  * p.cena*(1-ds.skonto/100))*(svat.procent_vat/100),2) WARTOSC_VAT,
                    ROUND((p.ilosc  * round(p.cena*(1-ds.skonto/100),2)*ds.kurs),2)
                    netto_sys,
                    ROUND((p.ilosc  * p.cena*(1-ds.skonto/100))*(svat.procent_vat/100)*ds.kurs,2) WARTOSC_VAT_SYS,
					wartosc_brutto wartosc_brutto_g,
					wartosc_vat wartosc_vat_g,
					round(wartosc_brutto*ds.kurs,2) wartosc_brutto_g_sys,
					round(wartosc_vat*ds.kurs,2) wartosc_vat_g_sys,
                    svat.oznaczenie oznaczenie_vat,
                    ds.sposob_przelicz,
					p.srednia_cena_zakupu*p.ilosc zakup
                FROM
                    POZYCJA p ,
                    artykul a,
                    S_STAWKA_VAT svat,
                    dokument_sp ds
                WHERE
                    p.art_id = a.art_id
                AND
                    A.NR_STAWKI_VAT = SVAT.NR_STAWKI_VAT
                AND
                    ds.doksp_id = p.doksp_id
                AND
                    p.status = 'O'
                AND
                    ds.doksp_id = :dokid
                AND
                    ds.rodzaj not in ('K', 'T')
        ) qq
    GROUP BY
        rodzaj,
        PROCENT_VAT,
        oznaczenie_vat,
        sposob_przelicz
UNION
SELECT
         rodzaj,
        procent_vat,
        oznaczenie_vat,
        sposob_przelicz,
        SUM(netto) NETTO,
        SUM(wartosc_vat) WARTOSC_VAT,
        SUM(netto_sys) netto_sys,
        SUM(wartosc_vat_sys) wartosc_vat_sys,
		SUM(wartosc_brutto_g) wartosc_brutto_g,
		SUM(wartosc_vat_g) wartosc_vat_g,
		SUM(wartosc_brutto_g_sys) wartosc_brutto_g_sys,
		SUM(wartosc_vat_g_sys) wartosc_vat_g_sys,
		SUM(zakup) wartosc_zakup
    FROM
        (
            SELECT
                    CASE
                        WHEN a.rodzaj <> 'U'
                        THEN 'T'
                        ELSE a.rodzaj
                    END rodzaj,
                    SVAT.PROCENT_VAT,
                   ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2)     -      round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2) netto, 
                   ROUND(ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2)*(svat.procent_vat/100),2)     -      ROUND(round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2)*(svat.procent_vat/100),2) WARTOSC_VAT, 
                  ROUND(ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2)*ds.kurs,2)     -     ROUND( round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2)*ds.kurs,2) netto_sys,
                   ROUND( ROUND(ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2)*(svat.procent_vat/100),2)*ds.kurs,2)     -     ROUND( ROUND(round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2)*(svat.procent_vat/100),2)*ds.kurs,2) WARTOSC_VAT_SYS,
                   ROUND(ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2)*(svat.procent_vat/100+1),2)     -      ROUND(round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2)*(svat.procent_vat/100+1),2) wartosc_brutto_g,
                    (ROUND(ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2)*(svat.procent_vat/100+1),2)-ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2))     -     (ROUND(round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2)*(svat.procent_vat/100+1),2)- round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2)) wartosc_vat_g,
                     ROUND(ROUND(ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2)*(svat.procent_vat/100+1),2)*ds.kurs,2)     -      ROUND(ROUND(round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2)*(svat.procent_vat/100+1),2)*ds.kurs,2) wartosc_brutto_g_sys,
                   ROUND( (ROUND(ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2)*(svat.procent_vat/100+1),2)-ROUND( p.ilosc * round(p.cena*(1-ds.skonto/100),2),2))*ds.kurs,2)     -     ROUND((ROUND(round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2)*(svat.procent_vat/100+1),2)- round(round(p.cena_przed * (1-ds.skonto/100),2) * p.ilosc_przed,2))*ds.kurs,2) wartosc_vat_g_sys,
                    svat.oznaczenie oznaczenie_vat,
                    ds.sposob_przelicz,
					p.srednia_cena_zakupu*p.ilosc zakup
                FROM
                    POZYCJA p ,
                    artykul a,
                    S_STAWKA_VAT svat,
                    dokument_sp ds
                WHERE
                    p.art_id = a.art_id
                AND
                    A.NR_STAWKI_VAT = SVAT.NR_STAWKI_VAT
                AND
                    p.status = 'K'
                AND
                    ds.doksp_id = p.doksp_id
                AND
                    ds.doksp_id = :dokid
                AND
                    ds.rodzaj in ('K', 'T')
        ) ww
    GROUP BY
        rodzaj,
        PROCENT_VAT,
        oznaczenie_vat,
        sposob_przelicz";

                PgSqlCommand cmd1 = new PgSqlCommand(sql1, postgresConnection);
                // The same :dokid parameter feeds both UNION branches.
                cmd1.Parameters.AddWithValue("dokid", doksp_id);

                var ds = new DataSet();
                var da4 = new PgSqlDataAdapter(cmd1);
                da4.Fill(ds);
                // The adapter opens the connection if needed, and the DataSet holds a single
                // result table, which is returned.
                dt = ds.Tables[0];
            }

            return dt;
        }

        /// <summary>
        /// Returns contractors that have at least one document with status 'W' issued within the
        /// inclusive date range, together with their payment method and company settings. Setting
        /// paragony adds the fixed rodzaj values G and T to the allowed document kinds.
        /// </summary>
        public DataTable EksportCDNOptimaKontrahent(DateTime dataOd, DateTime dataDo, bool paragony)
        {
            DataTable dt = new DataTable();
            using (var postgresConnection = GetConnectionPostG())
            {
                // Joining documents repeats a contractor once per matching document, and DISTINCT
                // collapses those rows to one per contractor. The inner join to S_SPOSOB_PLATNOSCI
                // drops contractors whose payment method has no match, while the left join to
                // s_spolki keeps contractors without a company.
                string sql1 = @"select DISTINCT 
										k.kontr_id,
										k.skrot,
										K.UWAGI, 
										k.aktywny,
										K.NR_SPOSOBU_PLATNOSCI, 
										SPL.NAZWA plat_nazwa, 
										SPL.NR_SPOSOBU_PLATNOSCI, 
										k.MAX_PRZETERMINOWANIE_FAKTURY, 
										K.MAX_KWOTA_NIESPLACONA, 
										spolki.ochrona_danych, 
										spolki.podmiot,
										k.typ, 
										k.rodzaj_kraj,
										k.blokada_sprzedazy
									from 
										dokument_sp ds, 
										kontrahent k left outer join s_spolki spolki on spolki.spolkaid = k.spolkaid,
										S_SPOSOB_PLATNOSCI spl
									where 
										ds.kontr_id = k.kontr_id
									and 
										K.NR_SPOSOBU_PLATNOSCI = SPL.NR_SPOSOBU_PLATNOSCI
									and 
										ds.rodzaj in ('F','K', 'D', 'Z'" + (paragony ? ",'G', 'T'" : "") + @") 
									and 
										ds.status = 'W'
									and 
										date(ds.data_wystawienia) >= :dataOd 
									and 
										date(ds.data_wystawienia) <= :dataDo";

                var ds = new DataSet();
                var cmd1 = new PgSqlCommand(sql1, postgresConnection);
                // Only the date part is passed, and the SQL compares date(data_wystawienia), so a
                // document issued late on dataDo is still included.
                cmd1.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd1.Parameters.AddWithValue("dataDo", dataDo.Date);
                var da4 = new PgSqlDataAdapter(cmd1);
                da4.Fill(ds);
                dt = ds.Tables[0];
            }
            return dt;
        }

        /// <summary>
        /// Returns purchase documents of kinds D, Z and Q with status 'W' and a supplier invoice
        /// number, issued within the inclusive date range, along with contractor, payment, currency
        /// and exchange-table details.
        /// </summary>
        public DataTable EksportCDNOPtimaZakup(DateTime dataOd, DateTime dataDo)
        {
            DataTable dt = new DataTable();
            using (var postgresConnection = GetConnectionPostG())
            {
                // The inner join to pozycja excludes documents with no positions and repeats the
                // rest once per position, which DISTINCT then collapses. Documents with bit 256
                // set in znacznik are excluded. The left joins keep documents that have no
                // contractor or no exchange table; those columns come back NULL.
                string sql1 = @"
								SELECT DISTINCT
										ds.doksp_id,
										ds.data_wystawienia,
										ds.data_transakcji,
										ds.data_wprowadzenia,
										ds.termin_platnosci ,
										ds.nr_fakt_dostawcy,
										ds.zafiskalizowany,
										k.kontr_id,
										k.skrot,
										k.nazwa,
										k.nip,
										k.panstwo,
										k.wojewodztwo,
										k.kod,
										k.miejscowosc,
										k.uwagi,
										k.ulica_nr,
										spl.nazwa sp_plat,
										ds.nr_sposobu_platnosci,
										swal.symbol,
										ds.kurs,
										ds.id_tabeli_kursu,
										ds.rodzaj,
										k.rodzaj_kraj,
										k.nipx,
										k.powiat,
										tk.data_obowiazywania,
										ds.filia_id,
										ds.nr_dok_powiazanego numer_powiazanego,
										ds.numer,
										ds.numerksef
									FROM
										dokument_sp ds left outer join	kontrahent k on ds.kontr_id = k.kontr_id
																				left outer join tabela_kursow tk on ds.id_tabeli_kursu=tk.id_tabeli,
										pozycja poz,
										s_sposob_platnosci spl,
										s_waluta swal

									WHERE
										ds.doksp_id = poz.doksp_id
									AND
										ds.nr_sposobu_platnosci = spl.nr_sposobu_platnosci
									AND
										swal.nr_waluty = ds.nr_waluty
									AND
										ds.rodzaj IN ('D','Z','Q')
									AND
										ds.status = 'W'
									AND
										ds.nr_fakt_dostawcy is not null
									AND
										(ds.znacznik & 256) <> 256
									AND
										date(ds.data_wystawienia) >= :dataOd
									AND
										date(ds.data_wystawienia) <= :dataDo";

                var ds = new DataSet();

                var cmd1 = new PgSqlCommand(sql1, postgresConnection);
                cmd1.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd1.Parameters.AddWithValue("dataDo", dataDo.Date);

                var da4 = new PgSqlDataAdapter(cmd1);
                da4.Fill(ds);
                dt = ds.Tables[0];
            }
            return dt;
        }

        /// <summary>
        /// Delegates to SVRaport.ZwrocWierzytelnosciRaport. Only rodzaj, idDokumentow and
        /// opcjaSplacenia come from the caller, and every other argument is fixed, including
        /// DateTime.Now as the moment of the call.
        /// </summary>
        public DataTable EkportCDNOptimaPlatnosci(string rodzaj, string idDokumentow, OpcjeSplacenia opcjaSplacenia)
        {
            SVRaport raport = new SVRaport();
            return raport.ZwrocWierzytelnosciRaport(DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, 0, opcjaSplacenia, new int[1], rodzaj, true, 0, "", false, 0, DateTime.Now, idDokumentow);
        }

        /// <summary>
        /// Returns entries in the form "kontr_id|skrot" for the given short names, querying them in
        /// batches over one connection. The result holds only names that the query matched, in the
        /// order the batches return them.
        /// </summary>
        public string[] ZwrocDaneKontrahentaWgSkrotu(string[] skroty)
        {
            var kontrIds = new List<string>();
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                var sb = new StringBuilder();

                int count = 0;
                foreach (string skrot in skroty)
                {
                    // Each short name is wrapped in single quotes with any embedded quote doubled,
                    // because the list is pasted straight into the SQL text instead of being bound
                    // as a parameter. A null name becomes an empty quoted string.
                    sb.AppendFormat("'{0}',", (skrot ?? string.Empty).Replace("'", "''"));
                    count++;
                    //nie powiększaj częściej listy
                    if (count > 900)
                    {
                        // A batch is flushed once count passes 900, so each query carries at most
                        // 901 names. The builder and counter are then reset for the next batch.
                        DopiszDoListySkrotow(polaczenie, sb, kontrIds);
                        sb = new StringBuilder();
                        count = 0;
                    }
                }

                // Sends the remainder. An empty input array sends no query and returns an empty
                // array.
                if (sb.Length > 0)
                    DopiszDoListySkrotow(polaczenie, sb, kontrIds);
            }
            return kontrIds.ToArray();
        }

        /// <summary>
        /// Do kolekcji danych na temat kontrahentów dopisuje oczekiwane pozycje w formacie: kontr_id|skrot
        /// </summary>
        /// <param name="polaczenie">Otwarte połączenie do bazy Postgres</param>
        /// <param name="sb">Zapisane po przecinkach skróty kontrahentów</param>
        /// <param name="kontrIds">Kolekcja danych o kontrahentach: kontr_id|skrot</param>
        private static void DopiszDoListySkrotow(PgSqlConnection polaczenie, StringBuilder sb, List<string> kontrIds)
        {
            // Strips the trailing comma left by the last appended name, leaving a list like
            // 'A','B'.
            string skroty = sb.ToString().TrimEnd(',');

            PgSqlCommand pgSqlCommand = polaczenie.CreateCommand();
            // The :skrot placeholder in DefZwrocDaneKontrahenta is replaced as text, so the quoted
            // list becomes part of the statement and no parameter is bound.
            string sqlQuery = DefZwrocDaneKontrahenta.Replace(":skrot", skroty);
            pgSqlCommand.CommandText = sqlQuery;
            using (PgSqlDataReader reader = pgSqlCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The first column is read as decimal and cast to int, and the second is read
                    // as a string.
                    int kontr_id = (int)reader.GetDecimal(0);
                    string skrot = reader.GetString(1);
                    kontrIds.Add(string.Format("{0}|{1}", kontr_id, skrot));
                }
            }
        }

        /// <summary>
        /// Saves substitute changes, then returns the full list and appends the incremental list to
        /// przyrost, all on one connection. If the save fails, it returns null with the error
        /// message in komunikat, and przyrost is left untouched. The save runs first so that both
        /// reads see the committed data.
        /// </summary>
        public List<string> ZwrocZastepniki(List<string> przyrost, out string komunikat)
        {
            var wyniki = new List<string>();

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                //zapisz dane o zastępnikach w tabelach PL
                if (!ZapiszListeZastepnikowPrzyrost(polaczenie, out komunikat))
                    return null;

                //zwróć pełną listę zastępników
                WypelnijKompletnaListeZastepnikow(polaczenie, wyniki);

                //zwróć listę przyrostową- w formacie zgżodnym z listą aktualizacji zastępników
                WypelnijPrzyrostowaListeZastepnikow(polaczenie, przyrost);
            }

            return wyniki;
        }

        /// <summary>
        /// Each row becomes "skrot;name;NIP;postcode;street;town". A NULL postcode, street or town
        /// becomes an empty string. Columns 0–2 are read without a NULL check.
        /// </summary>
        private static void WypelnijKompletnaListeZastepnikow(PgSqlConnection polaczenie, List<string> wyniki)
        {
            PgSqlCommand czytajZastepnikiCommand = polaczenie.CreateCommand();
            czytajZastepnikiCommand.CommandText = DefZwrocZastepniki;
            using (PgSqlDataReader reader = czytajZastepnikiCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    string glownySkrot = reader.GetString(0);
                    string glownyNazwa1 = reader.GetString(1);
                    string glownyNIP = reader.GetString(2);
                    string glownyKodPocz = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
                    string glownyUlica = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
                    string glownyMiejscowosc = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);

                    //zmień traktowanie apostrofów w nazwie
                    glownyNazwa1 = glownyNazwa1.Replace("\"", "\'").Replace(";", "_");
                    glownyNIP = glownyNIP.Replace("\"", "\'").Replace(";", "_");
                    glownyUlica = glownyUlica.Replace("\"", "\'").Replace(";", "_");
                    glownyMiejscowosc = glownyMiejscowosc.Replace("\"", "\'").Replace(";", "_");

                    string element = string.Format("{0};{1};{2};{3};{4};{5}", glownySkrot, glownyNazwa1, glownyNIP,
                        glownyKodPocz, glownyUlica, glownyMiejscowosc);
                    wyniki.Add(element);
                }
            }
        }

        /// <summary>
        /// Same layout as the full list plus a seventh field, the update date from column 6,
        /// formatted by Formatowanie.DajKrotkaData. Rows are appended to whatever the passed list
        /// already holds.
        /// </summary>
        private void WypelnijPrzyrostowaListeZastepnikow(PgSqlConnection polaczenie, List<string> wyniki)
        {
            PgSqlCommand czytajZastepnikiCommand = polaczenie.CreateCommand();
            czytajZastepnikiCommand.CommandText = DefZwrocZastepnikiPrzyrost;
            using (PgSqlDataReader reader = czytajZastepnikiCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    string glownySkrot = reader.GetString(0);
                    string glownyNazwa1 = reader.GetString(1);
                    string glownyNIP = reader.GetString(2);
                    string glownyKodPocz = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
                    string glownyUlica = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
                    string glownyMiejscowosc = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);
                    DateTime dataAktualizacji = reader.GetDateTime(6);

                    //zmień traktowanie apostrofów w nazwie
                    glownyNazwa1 = glownyNazwa1.Replace("\"", "\'").Replace(";", "_");
                    glownyNIP = glownyNIP.Replace("\"", "\'").Replace(";", "_");
                    glownyUlica = glownyUlica.Replace("\"", "\'").Replace(";", "_");
                    glownyMiejscowosc = glownyMiejscowosc.Replace("\"", "\'").Replace(";", "_");
                    string dataAktualizacjiStr = Formatowanie.DajKrotkaData(dataAktualizacji);

                    string element = string.Format("{0};{1};{2};{3};{4};{5};{6}", glownySkrot, glownyNazwa1, glownyNIP,
                        glownyKodPocz, glownyUlica, glownyMiejscowosc, dataAktualizacjiStr);
                    wyniki.Add(element);
                }
            }
        }

        /// <summary>
        /// Runs three statements in a fixed order inside one transaction: delete the records marked
        /// as removed earlier, insert or activate substitutes, then update the ones that were
        /// unlinked. The commit happens only after all three succeed. Any exception rolls
        /// everything back, stores the exception message in komunikat and returns false.
        /// </summary>
        private bool ZapiszListeZastepnikowPrzyrost(PgSqlConnection polaczenie, out string komunikat)
        {
            komunikat = null;

            PgSqlTransaction pgSqlTransaction = polaczenie.BeginTransaction();
            try
            {
                //usuń poprzednio usunięte rekordy, o ile powstały
                PgSqlCommand cmd = polaczenie.CreateCommand();
                cmd.CommandText = DefUsunPoprzednioUsunieteZastepniki;
                cmd.ExecuteNonQuery();

                //zaktualizuj listę zastępników o rekordy aktywujące zastępniki lub powdorujące powstanie nowych zastępników 
                PgSqlCommand cmd2 = polaczenie.CreateCommand();
                cmd2.CommandText = DefZapiszListeZastepnikowPrzyrost;
                cmd2.ExecuteNonQuery();

                //zapisz wejściową listę zastępników, odpinając zastępniki, jeśli trzeba
                PgSqlCommand cmd3 = polaczenie.CreateCommand();
                cmd3.CommandText = DefAktualizujZastepnikiOdpiete;
                cmd3.ExecuteNonQuery();

                //zatwierdź wszystkie zmiany rozpoczęte wyżej
                pgSqlTransaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                pgSqlTransaction.Rollback();
                komunikat = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns repayments with status 'W' whose date falls within the inclusive range, for
        /// receivables of type W, Z, P, F or K. Each row carries the receivable, the payment method
        /// flags and, where present, the document and contractor.
        /// </summary>
        public DataTable ZwrocSplatyZaOkres(DateTime dataOd, DateTime dataDo)
        {
            DataTable dt = new DataTable();
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // The receivable and payment method are inner joins and must exist. Document,
                // contractor and currency are left joins, and the currency is reached through the
                // document, so sw_symbol is NULL for a receivable with no document.
                const string sql = @"SELECT
										s.data_splaty,
										s.wartosc,
										s.wartosc_pln,
										s.uzyt_id s_uzyt_id,
										w.typ w_typ,
										w.rodzaj w_rodzaj,
										sp.nazwa sp_nazwa,
										sp.gotowka sp_gotowka,
										sp.polcard sp_polcard,
										sp.zadluzajacy sp_zadluzajacy,
										sp.rozliczenia sp_rozliczenia,
										sp.odblok_gotowka sp_odblok_gotowka,
										sw.symbol sw_symbol,
										w.numer dsp_numer,
										dsp.doksp_id dsp_doksp_id,
										w.kontr_skrot k_skrot,
										k.nazwa k_nazwa,
										dsp.filia_id dsp_filia_id,
										w.nr_fakt_dostawcy nr_fakt_dostawcy,
										s.nr_sposobu_platnosci splata_sposob_platnosci
									FROM
										wierzytelnosc_splata s
									JOIN wierzytelnosc w
									ON
										s.wierz_id = w.wierz_id
									LEFT OUTER JOIN dokument_sp dsp
									ON
										w.doksp_id=dsp.doksp_id
									LEFT OUTER JOIN kontrahent k
									ON
										w.kontr_id=k.kontr_id
								   JOIN s_sposob_platnosci sp
									ON
										sp.nr_sposobu_platnosci=w.nr_sposobu_platnosci
									left outer JOIN s_waluta sw
									ON
										sw.nr_waluty = dsp.nr_waluty
									WHERE
										s.status='W'
									AND
										w.typ IN ('W', 'Z', 'P', 'F', 'K')
									AND
										date(s.data_splaty) >= :dataOd
									AND
										date(s.data_splaty) <= :dataDo";

                DataSet ds = new DataSet();
                PgSqlDataAdapter da = new PgSqlDataAdapter(sql, polaczenie);
                da.SelectCommand.Parameters.AddWithValue("dataOd", dataOd.Date);
                da.SelectCommand.Parameters.AddWithValue("dataDo", dataDo.Date);
                da.Fill(ds);
                dt = ds.Tables[0];
            }

            return dt;
        }

        /// <summary>
        /// Zwraca listę art_id dla wszystkich pozycji dokumetu
        /// </summary>
        /// <param name="id">doksp_id dokumnetu</param>
        private int[] GetArticlesIdsFromDocument(int id)
        {
            // Uses a separate connection. An article that appears in several positions yields its
            // id more than once, which does not affect the EXISTS check that uses this list.
            string sql = "SELECT art_id FROM pozycja WHERE doksp_id = :id ";
            List<int> ids = new List<int>();

            using (PgSqlConnection postgresConnection = GetConnectionPostG())
            {
                using (PgSqlCommand cmd = new PgSqlCommand(sql, postgresConnection))
                {
                    cmd.Parameters.Add("id", id);

                    using (PgSqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int artId = reader.GetInt(0);
                            ids.Add(artId);
                        }
                    }
                }
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Sprawdza, czy dokument zawiera art_id z mechanizmem podzielonej płatności (MPP)
        /// </summary>
        /// <param name="docId">id dokumentu</param>
        public bool CheckDocumentWithMpp(int docId)
        {
            // Runs outside the try block, so an error while reading the positions propagates to
            // the caller instead of returning false.
            int[] artIds = GetArticlesIdsFromDocument(docId);

            try
            {
                using (PgSqlConnection postgresConnection = GetConnectionPostG())
                {
                    // The ids are ints, so joining them gives only digits, minus signs and commas
                    // in the IN list.
                    string artIdsStr = string.Join(",", artIds);

                    // EXISTS yields true when at least one listed article has mpp = 'T', and false
                    // otherwise.
                    string sql = "SELECT exists(SELECT 1 FROM artykul WHERE art_id IN (" + artIdsStr + ") AND mpp = 'T')";

                    using (PgSqlCommand cmd = new PgSqlCommand(sql, postgresConnection))
                    {
                        object result = cmd.ExecuteScalar();

                        return (result != null) ? (bool)result : false;
                    }
                }
            }
            catch
            {
                // Any exception raised while opening the connection or running the query is turned
                // into false, so the caller cannot tell a failed check from a document without MPP
                // articles.
                return false;
            }
        }
    }
}
