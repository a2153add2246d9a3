/*
 * Reads one day's accounting documents from the database for the Xpertis export and returns them
 * as DTO arrays through Dapper. Each document kind is read in two steps. A header query selects
 * the documents issued (for cash reports, closed) on the given day, and an entries query returns
 * their lines summed per VAT rate. Header rows carry an id (doksp_id, dokmag_id, zbiorcza_id or
 * RAP_ID) that the caller passes back to the matching per-id entries method. Receipts and receipt
 * corrections have no id, so their entries are fetched for the same day and grouped by document
 * number instead.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories;

namespace SelroTro.MotoDB.Exports.Accounting.Xpertis.Repositories
{
    /// <summary>
    /// One instance implements all six repository interfaces, so one object can be registered for
    /// each of them. Every method runs a single SELECT with no transaction or caching, so calls can
    /// come in any order and each repeated call queries the database again.
    /// </summary>
    public class XpertisDtoRepository_v7 : 
        IXpertisDtoRepository,
        IXpertisInvoiceDtoRepository,
        IXpertisReceiptsDtoRepository,
        IXpertisCollectiveInvoiceCorrectionsDtoRepository,
        IXpertisPurchasesDtoRepository,
        IXpertisCashRegistryDtoRepository
    {
        /// <summary>
        /// Shared by every query. The class never opens, closes or disposes it, so its lifetime
        /// belongs to whoever created it.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        /// <summary>
        /// Dapper opens a closed connection for the duration of a query and closes it again
        /// afterwards, so the connection may be handed in either open or closed.
        /// </summary>
        public XpertisDtoRepository_v7(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Selects dokument_sp rows of kind 'F' and status 'W' issued on the given day. It leaves
        /// out any row with bit value 2 set in znacznik, and a NULL znacznik also fails that test.
        /// It also leaves out any row that a kind 'J' document issued the same day points to
        /// through id_powiazanego. data_transakcji is replaced by the latest issue date of
        /// dokument_mag rows whose nr_dok_powiazanego equals this numer, but only when that date
        /// falls in an earlier calendar month. A linked date in the previous month wins; a date in
        /// the same or a later month, or no link at all, keeps d.data_transakcji.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryInvoices(DateTime dateTime)
        {
            // GTU_InvoiceItems lists the distinct kod_gtu values of the document's articles.
            // GTU_Invoice lists its document-level codes other than 'RO', 'WEW' and 'FP', and
            // GTU_InvoiceType lists only those three. LEFT cuts each list to 70, 25 or 6
            // characters, then BTRIM strips commas at either end, so a cut such as 'A,B,' becomes
            // 'A,B'; a list with no codes comes back NULL. Cash payments (gotowka 'T') get an
            // empty rachunek, others get the branch account, or NULL when there is no branch row.
            // MPP defaults to 'N' when there is no dokument_mpp row.
            const string sql = @"SELECT
                             d.doksp_id AS id
                            ,d.numer
                            ,d.filia_id
                            ,d.data_wystawienia
                            ,CASE 
                                WHEN dm.data_wystawienia IS NOT NULL 
                                     AND date_trunc('month', dm.data_wystawienia) < date_trunc('month', d.data_transakcji)
                                THEN dm.data_wystawienia 
                                ELSE d.data_transakcji 
                            END AS data_transakcji
                            ,d.termin_platnosci
                            ,k.fiks AS kontrahent_fiks
                            ,k.rodzaj_kraj AS kontrahent_rodzaj
                            ,(CASE WHEN d_sp.gotowka = 'T' THEN '' ELSE sf.rachunek END) AS rachunek
                            ,d_sp.polcard AS czy_platnosc_karta
                            ,d_sp.gotowka AS czy_platnosc_gotowka
                            ,d.kurs
                            ,d.netto AS wartosc_netto
                            ,d.vat AS wartosc_vat
                            ,d_wal.symbol AS symbol_waluty
                            ,COALESCE(dmpp.mpp, 'N') AS MPP
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                                FROM artykul a
                                JOIN pozycja p ON a.art_id = p.art_id
                                WHERE p.doksp_id = d.doksp_id ) AS GTU_InvoiceItems
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                            FROM mbiz.gtu_dokument gd 
    			                            WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                                AND gd.kod NOT IN ('RO', 'WEW', 'FP')
    			                            GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                            FROM mbiz.gtu_dokument gd 
    			                            WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                                AND gd.kod IN ('RO', 'WEW', 'FP')
    			                            GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                            ,d_sp.nazwa AS platnosc_nazwa
                            ,d.zafiskalizowany
                        FROM dokument_sp d 
                            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                            LEFT OUTER JOIN kontrahent k on d.kontr_id=k.kontr_id
                            LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.doksp_id 
                            LEFT JOIN s_filia sf ON sf.filia_id = d.filia_id
                            LEFT JOIN (
							   SELECT 
							     nr_dok_powiazanego, 
							     MAX(data_wystawienia) AS data_wystawienia
							   FROM dokument_mag
							   GROUP BY nr_dok_powiazanego
							 ) dm ON dm.nr_dok_powiazanego = d.numer
                        WHERE date(d.data_wystawienia)= :dateTime
	                        AND d.rodzaj='F'
	                        AND d.status='W'
	                        AND (d.znacznik & 2) <> 2
	                        AND NOT EXISTS (
                                SELECT 1 
                                FROM dokument_sp 
                                WHERE rodzaj='J' 
                                    AND date(data_wystawienia)=:dateTime 
                                    AND d.doksp_id=id_powiazanego
                            )
                        ORDER BY d.rodzaj, d.podtyp, d.doksp_id";


            // Dapper binds the anonymous object's dateTime to :dateTime and maps each column to
            // the DTO member with the same name. A column alias with no matching member leaves
            // that member at its default, so aliases must stay in step with the DTO. No rows gives
            // an empty array, not null.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Totals the lines of one dokument_sp, identified by the id from QueryInvoices, per VAT
        /// rate, counting only pozycja rows with status 'O'. Grouping by doksp_id together with
        /// that document's own columns leaves procent_vat as the column that splits rows, giving
        /// one row per rate used. An unknown id, or a document with no status 'O' lines, returns an
        /// empty array.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedInvoiceEntries(int invoiceId)
        {
            // The discounted unit price is rounded to two decimals, then multiplied by ilosc and
            // rounded again. Gross applies the VAT rate to the rounded unit price before
            // multiplying. Example with cena 10.00, skonto 15, ilosc 3 and 23 percent VAT: the net
            // unit is 8.50 and line net is 25.50; the gross unit 10.455 rounds to 10.46, giving
            // line gross 31.38. That is 0.01 more than 25.50 × 1.23 rounded (31.37), so gross is
            // not simply net plus rounded VAT.
            const string sql =
                @"SELECT
			            d.doksp_id
                        ,d.filia_id
			            ,d.numer AS numer_faktury
			            ,d.kurs
			            ,d_vat.procent_vat
                        ,d_wal.symbol AS symbol_waluty
			            ,SUM( ROUND( ROUND( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2 )) AS wartosc_netto
                        ,SUM( ROUND( ROUND( ROUND( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 )) AS wartosc_brutto
                        ,d.sposob_przelicz
		            FROM
			            pozycja p 
                        JOIN dokument_sp d ON p.doksp_id = d.doksp_id
                        JOIN s_stawka_vat d_vat ON p.nr_stawki_vat = d_vat.nr_stawki_vat
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
		            WHERE
			            p.doksp_id = :invoiceId
			            AND p.status = 'O'
		            GROUP BY
			            d.doksp_id
                        ,d.filia_id
                        ,d_wal.symbol
			            ,d.kurs
			            ,d_vat.procent_vat
                        ,d.sposob_przelicz";

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { invoiceId }).ToArray();
        }

        /// <summary>
        /// Returns headers for dokument_sp rows of kind 'G' and status 'W' issued on the given day,
        /// again skipping those pointed to by a same-day kind 'J' document. No id column is
        /// selected, so lines cannot be fetched per document. QueryAggregatedReceiptEntries returns
        /// them for the whole day, with numer_faktury to pair against these numer values.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceipts(DateTime dateTime)
        {
            // data_wystawienia is cut to a date here, while the invoice header keeps the stored
            // value. The s_waluta join contributes no column, but it still drops documents that
            // have no matching currency row.
            const string sql = @"SELECT
                            d.numer
                            ,d.filia_id
                            ,DATE(d.data_wystawienia) AS data_wystawienia
                            ,d_sp.polcard AS czy_platnosc_karta
                            ,d.netto AS wartosc_netto
                            ,d.vat AS wartosc_vat
                            ,d_sp.nazwa AS platnosc_nazwa
                            ,d.zafiskalizowany
                        FROM dokument_sp d 
                            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        WHERE date(d.data_wystawienia) = :dateTime
                            AND d.rodzaj='G'
                            AND d.status='W'
                            AND NOT EXISTS (
                                SELECT 1 
                                FROM dokument_sp 
                                WHERE rodzaj='J' 
                                    AND date(data_wystawienia) = :dateTime 
                                    AND d.doksp_id=id_powiazanego)";

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the lines of the receipts that QueryReceipts returns for the same day, using the
        /// same kind, status and kind 'J' filters, so both calls need the same dateTime to line up.
        /// Only pozycja rows with status 'O' count, so a receipt with no such line has a header but
        /// no entries. Rows split per numer, filia_id, day, kurs, procent_vat, payment method and
        /// currency.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptEntries(DateTime dateTime)
        {
            // Net and gross use the same two-step rounding as invoice lines. For example, cena
            // 10.00, skonto 15 and ilosc 3 at 23 percent give 25.50 net and 31.38 gross. Grouping
            // is by numer rather than doksp_id, so documents that share numer, filia_id, day and
            // every other grouped value are summed into one row.
            const string sql = @"SELECT
                            d.numer as numer_faktury
			                ,d.filia_id
			                ,DATE(d.data_wystawienia) AS data_wystawienia
			                ,d.kurs
			                ,d_vat.procent_vat
                            ,d_wal.symbol AS symbol_waluty
                            ,d_sp.polcard AS czy_platnosc_karta
			                ,SUM(round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2 )) AS wartosc_netto
                            ,SUM(round( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 )) AS wartosc_brutto
		                FROM
			                pozycja p 
                            JOIN dokument_sp d ON p.doksp_id = d.doksp_id
                            JOIN s_stawka_vat d_vat ON	p.nr_stawki_vat = d_vat.nr_stawki_vat
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
		                WHERE date(d.data_wystawienia)= :dateTime			
           	                AND d.rodzaj='G'
	                        AND d.status='W'
	                        AND not exists (
                                SELECT 1 
                                FROM dokument_sp 
                                WHERE rodzaj='J' 
                                    AND date(data_wystawienia)= :dateTime 
                                    AND d.doksp_id=id_powiazanego
                            )
                            AND p.status = 'O'
                        GROUP BY
                            d.numer
			                ,d.filia_id
			                ,DATE(d.data_wystawienia)
                            ,d.kurs
                            ,d_vat.procent_vat
                            ,d_sp.polcard
                            ,d_sp.nr_sposobu_platnosci
                            ,d_wal.symbol";

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { dateTime }).ToArray();
        }
        
        /// <summary>
        /// Returns headers of dokument_mag rows of kind 'P' and status 'W' issued on the given day,
        /// with dokmag_id as id for QueryAggregatedPurchaseInvoiceEntries. Payment method, due
        /// date, transaction date and the zafiskalizowany flag come from the dokument_sp documents
        /// that its pozycja rows also point to, gathered in the CTE. The join to the CTE is inner,
        /// so a purchase none of whose lines links to a dokument_sp row is left out.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryPurchaseInvoices(DateTime dateTime)
        {
            // The CTE groups by dokmag_id and every borrowed column, which folds lines that share
            // one linked document's values into a single row. If the linked documents differ in
            // any of these values, the CTE yields several rows for that dokmag_id and the header
            // repeats once per variant. The GTU subqueries read lines by dokmag_id and split out
            // 'MK', 'VAT_RR' and 'WEW' instead of the sales codes.
            const string sql = @"WITH temp_sposob_platnosci AS (
                        SELECT 
                             p.dokmag_id 
                            ,sp.polcard
                            ,sp.gotowka
                            ,dsp.termin_platnosci
                            ,dsp.data_transakcji
                            ,sp.nazwa
                            ,dsp.zafiskalizowany
                        FROM 
	                        dokument_sp dsp,
	                        dokument_mag dmag,
	                        pozycja p,
	                        s_sposob_platnosci sp
	                    WHERE  
                            p.doksp_id=dsp.doksp_id 
	                        AND p.dokmag_id=dmag.dokmag_id
	                        AND dmag.rodzaj = 'P'
	                        AND dmag.status = 'W'
	                        AND date(dmag.data_wystawienia) = :dateTime
	                        AND dsp.nr_sposobu_platnosci=sp.nr_sposobu_platnosci 
	                    GROUP BY p.dokmag_id 
                            ,sp.polcard
                            ,sp.gotowka
                            ,dsp.termin_platnosci
                            ,dsp.data_transakcji
                            ,sp.nazwa
                            ,dsp.zafiskalizowany
                    )
                    SELECT
                        d.dokmag_id as id
                        ,d.numer
                        ,d.filia_id
                        ,d.data_wystawienia
                        ,tsp.data_transakcji
                        ,tsp.termin_platnosci
                        ,k.fiks as kontrahent_fiks
                        ,k.rodzaj_kraj as kontrahent_rodzaj
                        ,(CASE WHEN tsp.gotowka = 'T' THEN '' ELSE sf.rachunek END) AS rachunek
                        ,tsp.polcard as czy_platnosc_karta
                        ,tsp.gotowka as czy_platnosc_gotowka
                        ,d.kurs
                        ,d.netto as wartosc_netto
                        ,d.vat as wartosc_vat
                        ,d_wal.symbol as symbol_waluty
                        ,d.nr_fakt_dostawcy
                        ,COALESCE(dmpp.mpp, 'N') AS MPP
                        ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                            FROM artykul a
                            JOIN pozycja p ON a.art_id = p.art_id
                            WHERE p.dokmag_id = d.dokmag_id ) AS GTU_InvoiceItems
                        ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                        FROM mbiz.gtu_dokument gd 
    			                        WHERE gd.dok_id = d.dokmag_id AND gd.rodzaj = d.rodzaj 
                                            AND gd.kod NOT IN ('MK', 'VAT_RR', 'WEW')
    			                        GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                        ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                        FROM mbiz.gtu_dokument gd 
    			                        WHERE gd.dok_id = d.dokmag_id AND gd.rodzaj = d.rodzaj 
                                            AND gd.kod IN ('MK', 'VAT_RR', 'WEW')
    			                        GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                        ,tsp.nazwa AS platnosc_nazwa
                        ,tsp.zafiskalizowany
                    FROM dokument_mag d 
	                    JOIN temp_sposob_platnosci tsp ON d.dokmag_id = tsp.dokmag_id
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        LEFT OUTER JOIN kontrahent k ON d.kontr_id=k.kontr_id
                        LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.dokmag_id 
                        LEFT JOIN s_filia sf ON sf.filia_id = d.filia_id
                    WHERE date(d.data_wystawienia) = :dateTime
	                    AND d.rodzaj='P'
	                    AND d.status='W'
                    ORDER BY d.dokmag_id";

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Totals one dokument_mag's lines per VAT rate as SUM(ROUND(cena * ilosc, 2)). No skonto
        /// is applied, no pozycja status is filtered and no gross column is selected. Example: cena
        /// 3.333 and ilosc 3 give 9.999, which rounds to 10.00 for that line.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedPurchaseInvoiceEntries(int purchaseInvoiceId)
        {
            // nr_fakt_dostawcy, kurs and the currency all belong to the one dokument_mag picked by
            // :purchaseInvoiceId, so rows split by procent_vat. An id with no lines returns an
            // empty array.
            const string sql = @"SELECT
			                d.filia_id
			                ,d.nr_fakt_dostawcy
			                ,d.kurs
			                ,d_vat.procent_vat
                            ,d_wal.symbol AS symbol_waluty
			                ,SUM( ROUND(p.cena * p.ilosc, 2)) AS wartosc_netto
		                FROM
			                pozycja p
			                JOIN dokument_mag d ON p.dokmag_id = d.dokmag_id
			                JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
			                JOIN s_stawka_vat d_vat ON p.nr_stawki_vat = d_vat.nr_stawki_vat
		                WHERE
			                d.dokmag_id = :purchaseInvoiceId
		                GROUP BY
		                        d.filia_id
			                ,d.nr_fakt_dostawcy
			                ,d.kurs
                            ,d_vat.procent_vat
                            ,d_wal.symbol";

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { purchaseInvoiceId }).ToArray();
        }



        /// <summary>
        /// Reads dokument_sp rows of kind 'Z' in the same shape as QueryInvoices, with three
        /// differences. data_transakcji is taken as stored, with no dokument_mag date substitution;
        /// nr_fakt_dostawcy is added; and there is no znacznik filter. The same-day kind 'J'
        /// exclusion and the optional counterparty, MPP and branch joins still apply. doksp_id is
        /// returned as id for QueryAggregatedReturnToSupplierInvoiceEntries.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReturnToSupplierInvoices(DateTime dateTime)
        {
            // GTU columns use the sales code set 'RO', 'WEW', 'FP' with the same 70, 25 and 6
            // character caps. Results are ordered by doksp_id alone.
            const string sql = @"SELECT
                             d.doksp_id AS id
                            ,d.numer
                            ,d.filia_id
                            ,d.data_wystawienia
                            ,d.data_transakcji
                            ,d.termin_platnosci
                            ,k.fiks AS kontrahent_fiks
                            ,k.rodzaj_kraj AS kontrahent_rodzaj
                            ,(CASE WHEN d_sp.gotowka = 'T' THEN '' ELSE sf.rachunek END) AS rachunek
                            ,d_sp.polcard AS czy_platnosc_karta
                            ,d_sp.gotowka AS czy_platnosc_gotowka
                            ,d.kurs
                            ,d.netto AS wartosc_netto
                            ,d.vat AS wartosc_vat
                            ,d_wal.symbol AS symbol_waluty
                            ,d.nr_fakt_dostawcy
                            ,COALESCE(dmpp.mpp, 'N') AS MPP
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                                FROM artykul a
                                JOIN pozycja p ON a.art_id = p.art_id
                                WHERE p.doksp_id = d.doksp_id ) AS GTU_InvoiceItems
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                            FROM mbiz.gtu_dokument gd 
    			                            WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                                AND gd.kod NOT IN ('RO', 'WEW', 'FP')
    			                            GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                            FROM mbiz.gtu_dokument gd 
    			                            WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                                AND gd.kod IN ('RO', 'WEW', 'FP')
    			                            GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                            ,d_sp.nazwa AS platnosc_nazwa
                            ,d.zafiskalizowany
                        FROM dokument_sp d 
	                        JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                            LEFT OUTER JOIN kontrahent k ON d.kontr_id=k.kontr_id
                            LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.doksp_id 
                            LEFT JOIN s_filia sf ON sf.filia_id = d.filia_id
                        WHERE date(d.data_wystawienia)= :dateTime
	                        AND d.rodzaj='Z'
	                        AND d.status='W'
                            AND not exists 
                            (SELECT 1 
                                FROM dokument_sp 
                                WHERE rodzaj='J' 
                                AND date(data_wystawienia)=:dateTime 
                                AND d.doksp_id=id_powiazanego)
                        ORDER BY d.doksp_id";

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Totals one document's status 'O' lines per VAT rate as SUM(ROUND(cena * ilosc, 2)), like
        /// the purchase entries: no skonto and no gross column. The inner join to artykul selects
        /// nothing but acts as a filter, so a line whose art_id has no artykul row drops out of the
        /// sum.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReturnToSupplierInvoiceEntries(int returnInvoiceId)
        {
            // An unknown returnInvoiceId, or a document whose lines all have a status other than
            // 'O', yields an empty array.
            const string sql =
                @"SELECT
			                d.doksp_id
                            ,d.filia_id
			                ,d.numer AS numer_faktury
                            ,d.nr_fakt_dostawcy
			                ,d.kurs
			                ,d_vat.procent_vat
                            ,d_wal.symbol AS symbol_waluty
			                ,SUM( ROUND(p.cena * p.ilosc,2) ) AS wartosc_netto
		                FROM
			                pozycja p 
                            JOIN dokument_sp d ON p.doksp_id = d.doksp_id
                            JOIN s_stawka_vat d_vat ON	p.nr_stawki_vat = d_vat.nr_stawki_vat
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                            JOIN artykul a ON a.art_id = p.art_id
		                WHERE
			                p.doksp_id = :returnInvoiceId
			                AND p.status = 'O'
		                GROUP BY
			                d.doksp_id
                            ,d.filia_id
                            ,d.nr_fakt_dostawcy
                            ,d_wal.symbol
			                ,d.kurs
			                ,d_vat.procent_vat";

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { returnInvoiceId }).ToArray();
        }



        /// <summary>
        /// Returns dokument_sp rows of kind 'K' and status 'W' issued on the given day.
        /// numer_dokumentu_korygowanego is taken from the document that id_powiazanego points to.
        /// That link is an inner join, so a row with no id_powiazanego, or one pointing to a
        /// missing document, is not returned. There is no same-day kind 'J' exclusion and no
        /// znacznik filter. doksp_id is returned as id for QueryAggregatedCorrectionInvoiceEntries.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCorrectionInvoices(DateTime dateTime)
        {
            // The GTU columns read the correcting document's own lines and codes, not those of the
            // document it points to.
            const string sql = @"SELECT
                             d.doksp_id AS id
                            ,d.numer
                            ,d.filia_id
                            ,d.data_wystawienia
                            ,d.data_transakcji
                            ,d.termin_platnosci
                            ,k.fiks AS kontrahent_fiks
                            ,k.rodzaj_kraj AS kontrahent_rodzaj
                            ,(CASE WHEN d_sp.gotowka = 'T' THEN '' ELSE sf.rachunek END) AS rachunek
                            ,d_sp.polcard AS czy_platnosc_karta
                            ,d_sp.gotowka AS czy_platnosc_gotowka
                            ,d.kurs
                            ,d.netto AS wartosc_netto
                            ,d.vat AS wartosc_vat
                            ,d_wal.symbol AS symbol_waluty
                            ,dkor.numer AS numer_dokumentu_korygowanego
                            ,COALESCE(dmpp.mpp, 'N') AS MPP
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                                FROM artykul a
                                JOIN pozycja p ON a.art_id = p.art_id
                                WHERE p.doksp_id = d.doksp_id ) AS GTU_InvoiceItems
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                            FROM mbiz.gtu_dokument gd 
    			                            WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                                AND gd.kod NOT IN ('RO', 'WEW', 'FP')
    			                            GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                            FROM mbiz.gtu_dokument gd 
    			                            WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                                AND gd.kod IN ('RO', 'WEW', 'FP')
    			                            GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                            ,d_sp.nazwa AS platnosc_nazwa
                            ,d.zafiskalizowany
                        FROM dokument_sp d 
                            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                            JOIN dokument_sp dkor ON d.id_powiazanego=dkor.doksp_id
                            LEFT OUTER JOIN kontrahent k on d.kontr_id=k.kontr_id
                            LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.doksp_id 
                            LEFT JOIN s_filia sf ON sf.filia_id = d.filia_id
                        WHERE date(d.data_wystawienia)= :dateTime
	                        AND d.rodzaj='K'
	                        AND d.status='W'
                        ORDER BY d.rodzaj, d.doksp_id";

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns, per VAT rate, the change each status 'K' line makes: its rounded value at cena
        /// and ilosc minus its rounded value at cena_przed and ilosc_przed, both discounted by the
        /// document's skonto. Example with skonto 0 and 23 percent VAT: a line going from 3 to 2
        /// units at 10.00 gives net 20.00 - 30.00 = -10.00 and gross 24.60 - 36.90 = -12.30.
        /// Lowered values therefore come out negative.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCorrectionInvoiceEntries(int correctionInvoiceId)
        {
            // Lines with any pozycja status other than 'K' add nothing. sposob_przelicz is grouped
            // and returned alongside, as in the invoice entries.
            const string sql =
                @"SELECT
			                d.doksp_id
                            ,d.filia_id
			                ,d.numer AS numer_faktury
			                ,d.kurs
			                ,d_vat.procent_vat
                            ,d_wal.symbol as symbol_waluty
                            ,d.sposob_przelicz
			                ,SUM( ROUND( ROUND( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2) - ROUND( ROUND( p.cena_przed * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc_przed, 2 )) AS wartosc_netto
                            ,SUM( ROUND( ROUND( ROUND( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 ) - ROUND( ROUND( round( p.cena_przed * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc_przed, 2 )) AS wartosc_brutto
		                FROM
			                pozycja p 
                            JOIN dokument_sp d ON p.doksp_id = d.doksp_id
                            JOIN s_stawka_vat d_vat ON	p.nr_stawki_vat = d_vat.nr_stawki_vat
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
		                WHERE
			                p.doksp_id = :correctionInvoiceId
			                and p.status = 'K'
		                GROUP BY
			                d.doksp_id
                            ,d.sposob_przelicz
                            ,d.filia_id
                            ,d_wal.symbol
			                ,d.kurs
			                ,d_vat.procent_vat";

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { correctionInvoiceId }).ToArray();
        }

        /// <summary>
        /// Returns headers for dokument_sp rows of kind 'T' and status 'W' issued on the given day,
        /// with no same-day kind 'J' exclusion. Like receipts they carry no id.
        /// QueryAggregatedReceiptCorrectionEntries returns their lines for the same day, paired by
        /// numer.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceiptCorrections(DateTime dateTime)
        {
            // symbol_waluty is selected here, although the receipt header query omits it.
            const string sql = @"SELECT
                             d.numer
                            ,d.filia_id
                            ,DATE(d.data_wystawienia) as data_wystawienia
                            ,d_sp.polcard as czy_platnosc_karta
                            ,d.netto as wartosc_netto
                            ,d.vat as wartosc_vat
                            ,d_wal.symbol as symbol_waluty
                            ,d_sp.nazwa AS platnosc_nazwa
                            ,d.zafiskalizowany
                        FROM dokument_sp d 
                            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        WHERE date(d.data_wystawienia)= :dateTime
	                        and d.rodzaj='T'
	                        and d.status='W'";

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums, for one day, the after-minus-before difference of every status 'K' line on kind
        /// 'T' documents, using the same rounding as QueryAggregatedCorrectionInvoiceEntries. Rows
        /// split per numer, branch, day, kurs, VAT rate, payment method and currency, and
        /// platnosc_nazwa is grouped and returned too. Header and entries are both fetched by day,
        /// so both calls need the same dateTime. A document with no 'K' lines has a header but no
        /// entries.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptCorrectionEntries(DateTime dateTime)
        {
            // Example at 23 percent with skonto 0: a line cut from 2 units at 5.00 to 1 unit gives
            // net 5.00 - 10.00 = -5.00 and gross 6.15 - 12.30 = -6.15.
            const string sql = @"SELECT
                            d.numer AS numer_faktury
			                ,d.filia_id
			                ,DATE(d.data_wystawienia) AS data_wystawienia
			                ,d.kurs
			                ,d_vat.procent_vat
                            ,d_wal.symbol AS symbol_waluty
                            ,d_sp.polcard AS czy_platnosc_karta
			                ,SUM( ROUND( ROUND(p.cena*(1-skonto/100),2) * p.ilosc, 2) - ROUND(ROUND(p.cena_przed * (1-skonto/100), 2) * p.ilosc_przed, 2)) AS wartosc_netto
                            ,SUM( ROUND( ROUND( ROUND( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 ) - ROUND( ROUND( ROUND( p.cena_przed * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc_przed, 2 )) AS wartosc_brutto
                            ,d_sp.nazwa AS platnosc_nazwa
		                FROM
			                pozycja p 
                            JOIN dokument_sp d ON p.doksp_id = d.doksp_id
                            JOIN s_stawka_vat d_vat ON	p.nr_stawki_vat = d_vat.nr_stawki_vat
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
		                WHERE date(d.data_wystawienia)= :dateTime			
           	                AND d.rodzaj = 'T'
	                        AND d.status = 'W'
                            AND p.status = 'K'
                        GROUP BY
                            d.numer
			                ,d.filia_id
			                ,DATE(d.data_wystawienia)
                            ,d.kurs
                            ,d_vat.procent_vat
                            ,d_sp.polcard
                            ,d_sp.nr_sposobu_platnosci
                            ,d_wal.symbol
                            ,d_sp.nazwa";

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Selects every status 'W' dokument_sp that belongs to a korekta_zbiorcza issued on the
        /// given day; the day is tested on the collective document, not on its members. The result
        /// holds one row per member, so a collective correction with three qualifying members
        /// appears three times. Each of those rows shares kz.zbiorcza_id as id and the collective
        /// totals, but carries its member's corrected document number, payment method, MPP flag and
        /// GTU codes. Ordering by zbiorcza_id keeps the members of one collective next to each
        /// other.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCollectiveCorrectionInvoices(DateTime dateTime)
        {
            // kurs is fixed at 0 and the amounts come from kz. netto_pln and vat_pln are returned
            // as wartosc_netto_waluta_domyslna and wartosc_vat_waluta_domyslna, and rodzaj_zb is
            // returned as czy_skonto. data_transakcji is not selected. Each member's
            // id_powiazanego must point to an existing dokument_sp, because that join is inner.
            const string sql = @"SELECT
                             kz.zbiorcza_id AS id
                            ,kz.numer
                            ,kz.filia_id
                            ,kz.data_wystawienia
                            ,kz.termin_platnosci
                            ,k.fiks AS kontrahent_fiks
                            ,k.rodzaj_kraj AS kontrahent_rodzaj
                            ,(CASE WHEN d_sp.gotowka = 'T' THEN '' ELSE sf.rachunek END) AS rachunek
                            ,d_sp.polcard AS czy_platnosc_karta
                            ,d_sp.gotowka AS czy_platnosc_gotowka
                            ,0 AS kurs
                            ,kz.netto AS wartosc_netto
                            ,kz.vat AS wartosc_vat
                            ,kz.netto_pln AS wartosc_netto_waluta_domyslna
                            ,kz.vat_pln AS wartosc_vat_waluta_domyslna
                            ,d_wal.symbol AS symbol_waluty
                            ,dkor.numer AS numer_dokumentu_korygowanego
                            ,kz.rodzaj_zb AS czy_skonto
                            ,COALESCE(dmpp.mpp, 'N') AS MPP
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                                FROM artykul a
                                JOIN pozycja p ON a.art_id = p.art_id
                                WHERE p.doksp_id = d.doksp_id ) AS GTU_InvoiceItems
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                            FROM mbiz.gtu_dokument gd 
    			                            WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                                AND gd.kod NOT IN ('RO', 'WEW', 'FP')
    			                            GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                            ,(SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                            FROM mbiz.gtu_dokument gd 
    			                            WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                                AND gd.kod IN ('RO', 'WEW', 'FP')
    			                            GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                            ,d_sp.nazwa AS platnosc_nazwa
                            ,d.zafiskalizowany
                        FROM dokument_sp d 
                            JOIN korekta_zbiorcza kz ON d.zbiorcza_id = kz.zbiorcza_id
                            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                            JOIN dokument_sp dkor ON d.id_powiazanego=dkor.doksp_id
                            LEFT OUTER JOIN kontrahent k on d.kontr_id=k.kontr_id
                            LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.doksp_id 
                            LEFT JOIN s_filia sf ON sf.filia_id = d.filia_id
                        WHERE date(kz.data_wystawienia)= :dateTime
                            AND d.zbiorcza_id = kz.zbiorcza_id
	                        AND d.status='W'
                        ORDER BY kz.zbiorcza_id";

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums, for one korekta_zbiorcza id from QueryCollectiveCorrectionInvoices, the
        /// after-minus-before value of every status 'K' line of its member documents. It uses the
        /// same discount and rounding as the single correction entries but has no gross column.
        /// Rows split per id_powiazanego, branch, currency, kurs and VAT rate, and every row
        /// carries the collective number as numer_faktury. Example: a member correcting one
        /// document at two VAT rates yields two rows for that id_powiazanego.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCollectiveCorrectionInvoiceEntries(
            int collectiveCorrectionInvoiceId)
        {
            // Members are found through d.zbiorcza_id, which matches the id column of the header
            // query. The join to korekta_zbiorcza only supplies kz.numer.
            const string sql = @"SELECT
                            kz.numer AS numer_faktury
			                ,d.id_powiazanego
                            ,d.filia_id
			                ,d.kurs
			                ,d_vat.procent_vat
                            ,d_wal.symbol AS symbol_waluty
			                ,SUM(
                                ROUND( ROUND( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2) - ROUND( ROUND( p.cena_przed * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc_przed, 2 )
                            ) AS wartosc_netto
		                FROM
			                pozycja p 
                            JOIN dokument_sp d ON p.doksp_id = d.doksp_id
                            JOIN korekta_zbiorcza kz ON d.zbiorcza_id = kz.zbiorcza_id
                            JOIN s_stawka_vat d_vat ON	p.nr_stawki_vat = d_vat.nr_stawki_vat
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
		                WHERE
			                d.zbiorcza_id = :collectiveCorrectionInvoiceId
			                and p.status = 'K'
		                GROUP BY
                            kz.numer
			                ,d.id_powiazanego
                            ,d.filia_id
                            ,d_wal.symbol
			                ,d.kurs
			                ,d_vat.procent_vat"
                ;

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { collectiveCorrectionInvoiceId }).ToArray();
        }

        /// <summary>
        /// Returns the cash reports closed on the given day, tested on DATA_ZAMKNIECIA rather than
        /// the opening date, with RAP_ID as id for QueryCashRegistryReportItems. The inner join to
        /// s_filia by kasa_id drops a report whose kasa has no branch. Because filia_id is part of
        /// the grouping, a report repeats once per branch when several branches share its kasa.
        /// </summary>
        public XpertisRaportKasowyDto[] QueryCashRegistryReports(DateTime dateTime)
        {
            // Both tables are read from the mbiz schema explicitly. The GROUP BY covers every
            // selected column, so it acts as a DISTINCT and folds identical report and branch
            // pairs.
            var sql = @"SELECT
	                         kr.RAP_ID AS id
	                        ,kr.NUMER AS numer_raportu_kasowego
	                        ,kr.DATA_OTWARCIA
	                        ,kr.DATA_ZAMKNIECIA
	                        ,kr.kasa_id
                            ,sf.filia_id
                        FROM
	                        mbiz.KASA_RAPORT kr 
                            JOIN mbiz.s_filia sf ON kr.kasa_id = sf.kasa_id
                        WHERE date(kr.DATA_ZAMKNIECIA)=:dateTime
                        GROUP BY 
                             kr.rap_id
                            ,kr.numer
                            ,kr.data_otwarcia
                            ,kr.data_zamkniecia
                            ,kr.kasa_id
                            ,filia_id";

            return _dbConnection.Query<XpertisRaportKasowyDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Lists, in POZ_ID order, the positions of the given report's cash documents where both
        /// STATUS_DOK and STATUS_POZ are 'W'. A document without a counterparty gets
        /// kontrahent_fiks '00000'. A position not linked to a dokument_sp leaves the sale
        /// document's number and date NULL.
        /// </summary>
        public XpertisDokumentKasowyDto[] QueryCashRegistryReportItems(int cashRegistryReportId)
        {
            // filia_id comes from the linked sale document. Without one, it falls back to a branch
            // whose kasa_id matches the report's kasa, taking the first branch when they are
            // sorted by centrala descending. It stays NULL if no branch matches.
            var sql = @"
                        SELECT
                             KR.NUMER AS numer_raportu_kasowego
                            ,KR.kasa_id
                            ,DOK.NUMER AS numer_dokumentu_kasowego
                            ,coalesce(KONTR.FIKS,'00000') AS kontrahent_fiks
                            ,DOKSP.NUMER AS numer_dokumentu_sprzedazy
                            ,POZ.WARTOSC
                            ,POZ.OPIS
	                        ,DOKSP.DATA_WYSTAWIENIA AS data_wystawienia_dok_sprzedazy
	                        ,COALESCE(
                                doksp.filia_id, 
                                (SELECT filia_id FROM s_filia sf WHERE sf.kasa_id = kr.kasa_id ORDER BY sf.centrala DESC LIMIT 1)
                            ) AS filia_id
                        FROM
                            KASA_DOKUMENT DOK 
                            JOIN KASA_RAPORT KR ON DOK.RAP_ID = KR.RAP_ID    
                            JOIN KASA_POZYCJA POZ ON DOK.DOK_ID = POZ.DOK_ID
                            LEFT OUTER JOIN KONTRAHENT KONTR on DOK.KONTR_ID = KONTR.KONTR_ID
                            LEFT OUTER JOIN DOKUMENT_SP DOKSP on POZ.DOKSP_ID = DOKSP.DOKSP_ID
                        WHERE                                    
	                        DOK.STATUS_DOK='W'
	                        AND POZ.STATUS_POZ='W'
                            AND DOK.RAP_ID = :cashRegistryReportId
                        ORDER BY POZ.POZ_ID";

            // The anonymous member cashRegistryReportId binds :cashRegistryReportId. A report id
            // with no matching positions returns an empty array.
            return _dbConnection.Query<XpertisDokumentKasowyDto>(sql, new { cashRegistryReportId }).ToArray();
        }
    }
}
