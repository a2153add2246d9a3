/*
 * Reads one day's documents and their value lines from a PostgreSQL database through Dapper,
 * shaped for an accounting export. Each document family has a header query filtered by issue date
 * and a line query that sums position values per VAT rate; the line query takes a header id,
 * except for receipts and receipt corrections, which are summed for the whole day. Cash register
 * reports follow the same pattern, with reports selected by closing date and their items by report
 * id. Every method runs one SQL statement on the shared connection and returns a fully read array,
 * so calls can be made in any order.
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
    /// One class serves all six export repository interfaces, so a single instance and a single
    /// connection answer every header and line query. The methods are independent: none of them
    /// keeps state between calls.
    /// </summary>
    public class XpertisDtoRepository_v5 : IXpertisDtoRepository, IXpertisInvoiceDtoRepository, IXpertisReceiptsDtoRepository, IXpertisCollectiveInvoiceCorrectionsDtoRepository, IXpertisPurchasesDtoRepository, IXpertisCashRegistryDtoRepository
    {
        /// <summary>
        /// Injected and never opened, closed or disposed here, so the caller owns its lifetime.
        /// Dapper opens a closed connection for the duration of each query and closes it again. An
        /// already open connection is left open.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        /// <summary>
        /// Stores the connection as given, with no null check. A null argument only shows up as an
        /// exception on the first query.
        /// </summary>
        public XpertisDtoRepository_v5(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }
        
        /// <summary>
        /// Returns headers of documents with rodzaj 'F' and status 'W' that were issued on the
        /// given day. The id column of each row is the value that QueryAggregatedInvoiceEntries
        /// expects.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryInvoices(DateTime dateTime)
        {
            // Every column name or alias must match a DTO property for Dapper to map it. The
            // rachunek CASE yields an empty string when gotowka is 'T', and otherwise the branch
            // account. That account can be NULL when no s_filia row matches, and a NULL gotowka
            // also falls to the ELSE branch. The GTU subqueries join the distinct codes with
            // commas, cut the result to 70, 25 or 6 characters, and trim stray commas at the ends.
            // For example, a cut that lands right after a comma gives "A,B," and the trim turns it
            // into "A,B". The codes RO, WEW and FP are split off into GTU_InvoiceType, and the
            // rest go to GTU_Invoice. A document with no codes gets NULL in these columns. The
            // (znacznik & 2) <> 2 test drops rows that have that bit set. NOT EXISTS drops a
            // document only when a rodzaj 'J' document issued on the same day points at it through
            // id_powiazanego.
            var sql = @"SELECT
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

            // The day parameter is bound by name from the anonymous object. Only the column side
            // is cut to a date, so dateTime should carry no time part or no rows will match.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns one row per VAT rate for the given document, as identified by the id of an
        /// invoice header. Only positions with status 'O' are counted. An unknown id returns an
        /// empty array.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedInvoiceEntries(int invoiceId)
        {
            // Each position is first discounted and rounded to unit price, then multiplied by
            // quantity and rounded again before the SUM. For example, cena 10.005 with skonto 10
            // gives 9.0045, which rounds to 9.00, and with ilosc 3 that becomes 27.00. Gross
            // rounds the discounted unit price with VAT before the quantity is applied: 9.00 at
            // 23% is 11.07, times 3 gives 33.21. Because of this, gross is not simply net plus VAT
            // on the total. All other selected columns take a single value per document, so
            // grouping by them leaves one row per procent_vat.
            var sql = @"SELECT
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

            // The array holds the per-rate rows in whatever order the database returns them,
            // because the query has no ORDER BY.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { invoiceId }).ToArray();
        }

        /// <summary>
        /// Returns headers of rodzaj 'G' documents with status 'W' issued on the given day. The
        /// same-day 'J' exclusion applies here as well. These rows carry no id, so they cannot be
        /// passed to a per-document line query.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceipts(DateTime dateTime)
        {
            // data_wystawienia is cut to a date here. The header and the lines from
            // QueryAggregatedReceiptEntries can therefore be matched on number, branch and day,
            // which are the values both queries return.
            var sql = @"SELECT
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

            // The result has no ORDER BY, so the row order is not fixed.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the lines of every receipt that QueryReceipts returns for the same day, using the
        /// same rodzaj, status and 'J' filters, in one query rather than per document.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptEntries(DateTime dateTime)
        {
            // Positions need status 'O'. Rounding follows the same unit-then-quantity steps as the
            // invoice lines. Grouping by receipt number, branch, day, rate, currency, card flag
            // and payment method number gives one row per receipt and VAT rate. A receipt's
            // positions are split further only if those document-level values differ, which for a
            // single receipt they do not. The number is returned as numer_faktury so that it fills
            // the same DTO property as the invoice lines.
            var sql = @"SELECT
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

            // Returns an empty array when no receipts were issued that day.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns headers of warehouse documents with rodzaj 'P' and status 'W' issued on the
        /// given day. Their id is dokmag_id, which is the key that
        /// QueryAggregatedPurchaseInvoiceEntries expects.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryPurchaseInvoices(DateTime dateTime)
        {
            // The CTE has no payment data of its own on the warehouse document. It borrows payment
            // method, due date, transaction date and fiscal flag from the sales documents linked
            // through pozycja. It yields one row per dokmag_id and distinct combination of those
            // values, and the inner join keeps a header only if at least one of its positions
            // points at a sales document. The GTU subqueries match positions by dokmag_id. They
            // set aside MK, VAT_RR and WEW for GTU_InvoiceType instead of the codes that the sales
            // queries use. The ORDER BY keeps rows in dokmag_id order.
            var sql = @"WITH temp_sposob_platnosci AS (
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
            // Binds the same dateTime to both the CTE and the outer filter, so both sides look at
            // the same day.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns one row per VAT rate for a single warehouse document, identified by its
        /// dokmag_id.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedPurchaseInvoiceEntries(int purchaseInvoiceId)
        {
            // The net value is ROUND(cena * ilosc, 2) per position. No discount is applied and no
            // position status is filtered, unlike in the sales line queries. For example, cena
            // 3.333 with ilosc 3 gives 9.999, which rounds to 10.00. There is no gross column, so
            // the gross value on the DTO stays at its default.
            var sql = @"SELECT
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

            // The parameter name must match :purchaseInvoiceId in the SQL, because Dapper binds it
            // by property name.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { purchaseInvoiceId }).ToArray();
        }

        /// <summary>
        /// Returns headers of rodzaj 'Z' documents with status 'W' issued on the given day. The
        /// columns match QueryInvoices plus the supplier invoice number, with the same GTU splits
        /// and the same-day 'J' exclusion. The id is the doksp_id for
        /// QueryAggregatedReturnToSupplierInvoiceEntries.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReturnToSupplierInvoices(DateTime dateTime)
        {
            // The rachunek rule, the GTU truncate-and-trim steps and the MPP default of 'N' when
            // no dokument_mpp row exists all work as in the sales invoice query. Here the rows are
            // ordered by doksp_id only.
            var sql = @"SELECT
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

            // As in every other header query, the time part of dateTime must be zero for date() on
            // the column to match it.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns one row per VAT rate for a return document. The values are taken from positions
        /// with status 'O' and summed as ROUND(cena * ilosc, 2), without discount.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReturnToSupplierInvoiceEntries(int returnInvoiceId)
        {
            // The inner join to artykul drops any position whose art_id has no article row, even
            // though no article column is selected. nr_fakt_dostawcy is carried on each rate row
            // so that the lines can be related to the supplier invoice without the header.
            var sql = @"SELECT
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

            // An id with no status 'O' positions gives an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { returnInvoiceId }).ToArray();
        }

        /// <summary>
        /// Returns headers of rodzaj 'K' documents with status 'W' issued on the given day,
        /// together with the number of the document each one corrects. Unlike the invoice and
        /// return queries, this one has no 'J' exclusion.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCorrectionInvoices(DateTime dateTime)
        {
            // The inner join to dkor through id_powiazanego keeps only corrections whose linked
            // document exists. A correction with a NULL or dangling link is left out of the
            // export. dkor.numer fills numer_dokumentu_korygowanego. The GTU and rachunek columns
            // follow the same rules as in QueryInvoices.
            var sql = @"SELECT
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

            // Rows come back ordered by rodzaj and then doksp_id.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns one row per VAT rate holding the change a correction makes, for positions with
        /// status 'K'.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCorrectionInvoiceEntries(int correctionInvoiceId)
        {
            // Each position contributes its value after the correction minus its value before,
            // using cena and ilosc against cena_przed and ilosc_przed. Both sides are rounded the
            // same way. For example, with no discount, 2 × 10.00 before and 1 × 10.00 after gives
            // 10.00 − 20.00 = −10.00 net. Totals are negative when a correction lowers the value.
            // Gross applies VAT to the rounded unit price on each side before taking the
            // difference.
            var sql = @"SELECT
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

            // The id passed in is the id column of a QueryCorrectionInvoices row.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { correctionInvoiceId }).ToArray();
        }

        /// <summary>
        /// Returns headers of rodzaj 'T' documents with status 'W' issued on the given day. There
        /// is no id column and no 'J' exclusion.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceiptCorrections(DateTime dateTime)
        {
            // The issue date is cut to a day, like in QueryReceipts, so these rows match their
            // lines from QueryAggregatedReceiptCorrectionEntries by number, branch and day.
            var sql = @"SELECT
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

            // The result is not ordered, so callers should not rely on the row order.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the correction lines of every rodzaj 'T' document from the same day in one query,
        /// one row per document and VAT rate.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptCorrectionEntries(DateTime dateTime)
        {
            // The net and gross values are after-minus-before differences built as in
            // QueryAggregatedCorrectionInvoiceEntries, counting only positions with status 'K'.
            // Compared with the receipt line query, the grouping also includes the payment method
            // name, and that name is returned in platnosc_nazwa.
            var sql = @"SELECT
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

            // Returns an empty array when no receipt corrections were issued that day.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns headers for collective corrections issued on the given day. The result has one
        /// row per member document with status 'W', and every row carries the collective
        /// correction's own id, number, dates and totals.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCollectiveCorrectionInvoices(DateTime dateTime)
        {
            // kurs is always 0 here. The default-currency totals come from netto_pln and vat_pln
            // of the collective correction instead. rodzaj_zb fills czy_skonto. The GTU codes, the
            // fiscal flag, the payment data and dkor.numer come from the individual member
            // document, so rows of one correction can differ in these columns. The inner join to
            // dkor drops any member whose linked document is missing. The date filter uses
            // kz.data_wystawienia, not the member's own date. Ordering by zbiorcza_id keeps the
            // rows of one correction next to each other.
            var sql = @"SELECT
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

            // The id column of these rows is the zbiorcza_id that
            // QueryAggregatedCollectiveCorrectionInvoiceEntries takes.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns the change in net value per corrected document and VAT rate across all member
        /// documents of one collective correction.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCollectiveCorrectionInvoiceEntries(int collectiveCorrectionInvoiceId)
        {
            // All members are selected through d.zbiorcza_id, and only positions with status 'K'
            // count. Each position adds its rounded after value minus its rounded before value.
            // Grouping by id_powiazanego keeps each corrected document's totals separate. For
            // example, two members that correct different invoices at the same rate give two rows,
            // each with kz.numer as numer_faktury. No gross column is computed.
            var sql = @"SELECT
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
			                ,d_vat.procent_vat";

            // An id with no 'K' positions among its members returns an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { collectiveCorrectionInvoiceId }).ToArray();
        }

        /// <summary>
        /// Returns the cash register reports that were closed on the given day, paired with the
        /// branches assigned to each report's cash register.
        /// </summary>
        public XpertisRaportKasowyDto[] QueryCashRegistryReports(DateTime dateTime)
        {
            // The inner join to s_filia leaves out reports whose cash register has no branch. A
            // register shared by several branches gives one row per branch with the same report
            // id. The GROUP BY uses no aggregate functions and lists every selected column, so it
            // only removes exact duplicate rows. The open date plays no part in the filter, so a
            // report opened on an earlier day is included if it was closed on the given day.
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

            // Each row's id is the RAP_ID to pass to QueryCashRegistryReportItems.
            return _dbConnection.Query<XpertisRaportKasowyDto>(sql, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns the items of one cash report, limited to documents and items that both have
        /// status 'W', ordered by item id.
        /// </summary>
        public XpertisDokumentKasowyDto[] QueryCashRegistryReportItems(int cashRegistryReportId)
        {
            // The contractor number falls back to the literal '00000' when the document has no
            // contractor row. The sales document number and issue date stay NULL when an item is
            // not tied to a sales document. filia_id takes the sales document's branch first. If
            // that is missing, it takes a branch of the report's cash register, sorted by centrala
            // descending and limited to one. In PostgreSQL a descending sort puts NULL centrala
            // values first. Each item row repeats the report number and kasa_id.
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

            // An unknown report id, or a report with no 'W' items, gives an empty array rather
            // than an error.
            return _dbConnection.Query<XpertisDokumentKasowyDto>(sql, new { cashRegistryReportId }).ToArray();
        }
    }
}
