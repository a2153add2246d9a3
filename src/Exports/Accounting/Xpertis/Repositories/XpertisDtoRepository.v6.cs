/*
 * Reads one calendar day of accounting export data from a PostgreSQL database through Dapper and
 * returns document headers, VAT-grouped entry totals and cash-report rows as DTO arrays. Each
 * document family has a header query filtered on its issue date and an entry query that sums
 * position values per VAT rate, currency and exchange rate. Entry queries take either the id
 * column their header query returns or the same day. Every method runs one constant SQL string on
 * the single injected connection and materialises the result, so calls share only that connection
 * and may run in any order.
 */
using Dapper;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories;
using System;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Exports.Accounting.Xpertis.Repositories
{
    /// <summary>
    /// Dapper fills the DTO members from the column aliases, so an alias renamed in any query must
    /// be renamed in the matching DTO as well. The same DTO types are reused across document
    /// families, so each query fills only the members it selects and leaves the rest at their
    /// defaults.
    /// </summary>
    public class XpertisDtoRepository_v6 : IXpertisDtoRepository, IXpertisInvoiceDtoRepository, IXpertisReceiptsDtoRepository
        , IXpertisCollectiveInvoiceCorrectionsDtoRepository, IXpertisPurchasesDtoRepository, IXpertisCashRegistryDtoRepository
    {
        #region private fields

        /// <summary>
        /// This connection is used by every query. The class never opens, closes or disposes it, so
        /// its lifetime belongs to whoever supplies it. Dapper opens a closed connection for the
        /// length of one call and closes it again, and leaves an already open one open.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        #endregion

        public XpertisDtoRepository_v6(IDbConnection dbConnection)
        {
            // The connection is stored without a null check, so a null connection only fails when
            // the first query runs.
            _dbConnection = dbConnection;
        }

        #region IXpertisInvoiceRepository

        /// <summary>
        /// Returns dokument_sp rows issued on the given day with rodzaj 'F' and status 'W'. It
        /// skips rows whose znacznik has bit 2 set and rows that a rodzaj 'J' document issued the
        /// same day points at through id_powiazanego. data_transakcji becomes the latest linked
        /// dokument_mag issue date when that date is in an earlier month. For example, a linked
        /// date late in one month with a transaction early in the next gives the linked date, while
        /// both dates in the same month keep the transaction date. The returned id is doksp_id, the
        /// key QueryAggregatedInvoiceEntries filters on.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryInvoices(DateTime dateTime)
        {
            // GTU_InvoiceItems joins the distinct kod_gtu values of the document's positions with
            // commas. GTU_Invoice holds the document-level codes other than RO, WEW and FP, and
            // GTU_InvoiceType holds only those three. Each list is cut to 70, 25 or 6 characters,
            // and BTRIM strips commas left at either end, so 'FP,RO,WEW' cut to 6 gives 'FP,RO,'
            // and then 'FP,RO'. A document with no codes gets null. The dokument_mag derived table
            // takes MAX per nr_dok_powiazanego, so several linked rows still give one date per
            // invoice.
            const string query = @"SELECT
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

            // With no matching documents the result is an empty array, not null.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the status 'O' positions of one dokument_sp into one row per VAT percentage. The
        /// other grouping columns are fixed for a single document, so an invoice with two VAT rates
        /// returns two rows, and two rate entries sharing one percentage merge into a single row.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedInvoiceEntries(int invoiceId)
        {
            // Rounding happens per position, in stages. The discounted unit price is rounded to 2
            // places, then multiplied by quantity and rounded again, and only then summed. When
            // the discount factor works out to 0.95, a price of 10.00 becomes 9.50, and a quantity
            // of 3 gives a net of 28.50. For the gross, the rounded unit price is multiplied by
            // the VAT factor and rounded before the quantity is applied: with a factor of 1.08,
            // 9.50 becomes 10.26, and times 3 gives 30.78.
            const string query = @"SELECT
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

            // An id with no status 'O' positions returns an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { invoiceId }).ToArray();
        }

        #endregion

        #region IXpertisReceiptsRepository

        /// <summary>
        /// Returns rows with rodzaj 'G' and status 'W' issued on the given day, excluding those
        /// referenced by a same-day rodzaj 'J' document. Unlike invoices there is no znacznik
        /// filter, and no id column is selected, so the DTO id stays at its default.
        /// data_wystawienia is cut to the date, so its time part is dropped.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceipts(DateTime dateTime)
        {
            // Both joins are inner, so a receipt whose payment-method or currency number has no
            // dictionary row is left out of the headers.
            const string query = @"SELECT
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

            // The result holds one row per matching receipt. Kontrahent, account and GTU members
            // stay unset because the query does not select them.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Because receipt headers carry no id, entries are fetched for the whole day rather than
        /// per document. The WHERE clause repeats QueryReceipts' filters, so both methods cover the
        /// same receipts as long as the two filters are kept identical.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptEntries(DateTime dateTime)
        {
            // The net and gross sums use the same staged rounding as the invoice entries, over
            // status 'O' positions. Grouping by numer, filia, date and VAT percentage gives one
            // row per receipt per rate. nr_sposobu_platnosci is grouped on but not selected, so it
            // only separates rows that differ in payment method.
            const string query = @"SELECT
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

            // The result holds one row per receipt, VAT rate and payment method, or an empty array
            // when the day has none.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { dateTime }).ToArray();
        }

        #endregion

        #region IXpertisPurchasesDtoRepository

        /// <summary>
        /// Returns dokument_mag rows with rodzaj 'P' and status 'W' issued on the given day. The id
        /// column is dokmag_id, the key QueryAggregatedPurchaseInvoiceEntries takes. Payment
        /// method, due date, transaction date, payment name and the fiscal flag are not stored on
        /// dokument_mag here; they come from a dokument_sp that shares positions with it.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryPurchaseInvoices(DateTime dateTime)
        {
            // The CTE reaches dokument_sp through pozycja rows that carry both dokmag_id and
            // doksp_id. GROUP BY then collapses the many position rows into one row per payment
            // combination. A dokument_mag with no such shared position is dropped by the inner
            // join. One whose positions point at sales documents with different payment data
            // yields one header row per distinct combination. The GTU subqueries match on
            // dokmag_id and split off MK, VAT_RR and WEW instead of the sales code set.
            const string query = @"WITH temp_sposob_platnosci AS (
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


            // Rows are sorted by dokmag_id. An empty day gives an empty array.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums every position of one dokument_mag, with no status filter and no discount applied,
        /// into one row per VAT percentage. Only the net value is selected, so the gross member is
        /// left unset.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedPurchaseInvoiceEntries(int purchaseInvoiceId)
        {
            // Each line is rounded before summing. A price of 3.333 times 3 gives 9.999, which
            // rounds to 10.00, and the document net is the sum of such rounded lines.
            const string query = @"SELECT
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

            // An unknown dokmag_id yields an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { purchaseInvoiceId }).ToArray();
        }

        #endregion

        #region IXpertisReturnToSupplierDtoRepository

        /// <summary>
        /// Returns dokument_sp rows with rodzaj 'Z' and status 'W' issued on the given day,
        /// excluding those referenced by a same-day rodzaj 'J' document. Unlike invoices it keeps
        /// data_transakcji as stored and applies no znacznik filter. It adds nr_fakt_dostawcy, and
        /// its id is doksp_id.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReturnToSupplierInvoices(DateTime dateTime)
        {
            // The payment-method and currency joins are inner, so a document without either
            // dictionary row is not exported. Kontrahent, dokument_mpp and s_filia are outer
            // joins, so kontrahent_fiks and the account come back null when absent, and MPP falls
            // back to 'N'.
            const string query = @"SELECT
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

            // Ordered by doksp_id. An empty day gives an empty array.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the status 'O' positions of one dokument_sp by VAT percentage, using price times
        /// quantity rounded per line with no discount factor. Only the net value is produced.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReturnToSupplierInvoiceEntries(int returnInvoiceId)
        {
            // The inner join to artykul means a position whose art_id has no artykul row adds
            // nothing to the net. The grouping columns other than the VAT percentage are fixed per
            // document, so the result has one row per rate.
            const string query = @"SELECT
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

            // An id with no status 'O' positions returns an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { returnInvoiceId }).ToArray();
        }

        #endregion

        #region IXpertisCollectiveInvoiceCorrectionsDtoRepository

        #region Korygujace Indywidualne
        /// <summary>
        /// Returns dokument_sp rows with rodzaj 'K' and status 'W' issued on the given day. The
        /// inner join on id_powiazanego supplies numer_dokumentu_korygowanego, so a correction
        /// whose id_powiazanego matches no dokument_sp is not returned. Unlike invoices, no rodzaj
        /// 'J' exclusion is applied.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCorrectionInvoices(DateTime dateTime)
        {
            // rodzaj is fixed by the WHERE clause, so the ORDER BY sorts by doksp_id alone. The
            // GTU subqueries use the same RO/WEW/FP split as invoices, applied to the correction
            // document's own positions and codes.
            const string query = @"SELECT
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

            // Each correction id returned here is the key QueryAggregatedCorrectionInvoiceEntries
            // takes.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the difference between each status 'K' position's current price and quantity and
        /// its cena_przed and ilosc_przed, per VAT percentage, for one dokument_sp. A negative
        /// result means the correction lowered the value.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCorrectionInvoiceEntries(int correctionInvoiceId)
        {
            // Both halves of each difference are rounded in the same stages as invoice entries
            // before subtracting. With a discount factor of 1, a position that went from 10.00
            // times 3 to 10.00 times 2 gives 20.00 minus 30.00, which is -10.00 net. A position
            // whose price changed from 10.00 to 9.00 at quantity 2 gives -2.00.
            const string query = @"SELECT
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

            // An id without status 'K' positions returns an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { correctionInvoiceId }).ToArray();
        }
        #endregion
        #region Paragony

        /// <summary>
        /// Returns rows with rodzaj 'T' and status 'W' issued on the given day. The issue date is
        /// cut to a date and no id is selected. No rodzaj 'J' exclusion is applied, unlike the
        /// receipt headers.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceiptCorrections(DateTime dateTime)
        {
            // Both joins are inner, so a document whose payment-method or currency number has no
            // dictionary row is skipped.
            const string query = @"SELECT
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
            // The result holds one row per matching document, or an empty array.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Fetches all status 'K' positions of the day's rodzaj 'T', status 'W' documents, since
        /// the headers carry no id. They are grouped like receipt entries, with the payment name
        /// added, giving one row per document, VAT rate and payment method.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptCorrectionEntries(DateTime dateTime)
        {
            // The net and gross values are current-minus-before differences, rounded in stages per
            // position exactly as in QueryAggregatedCorrectionInvoiceEntries. A position whose
            // quantity was unchanged but whose price dropped contributes the price drop times the
            // quantity.
            const string query = @"SELECT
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
            // An empty day returns an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { dateTime }).ToArray();
        }
        #endregion
        #region Zbiorcze
        /// <summary>
        /// Returns one row per status 'W' dokument_sp attached to a korekta_zbiorcza whose issue
        /// date is the given day. A collective correction covering three documents therefore gives
        /// three rows sharing id, numer and totals, differing in numer_dokumentu_korygowanego,
        /// payment data and GTU codes. id is zbiorcza_id, the key the collective entry method
        /// takes. kurs is always 0. netto_pln and vat_pln fill the _waluta_domyslna members, and
        /// rodzaj_zb fills czy_skonto.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCollectiveCorrectionInvoices(DateTime dateTime)
        {
            // The date filter uses kz.data_wystawienia, not the member document's date. The GTU
            // subqueries and the fiscal flag are read from the member dokument_sp d, not from
            // korekta_zbiorcza. The inner join on id_powiazanego drops members whose corrected
            // document does not exist.
            const string query = @"SELECT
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

            // Rows are sorted by zbiorcza_id, so the rows of one collective correction are
            // adjacent.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the current-minus-before net value of the status 'K' positions across all documents
        /// of one korekta_zbiorcza. Grouping includes id_powiazanego, so the result has one row per
        /// corrected document per VAT percentage, each labelled with the collective number as
        /// numer_faktury.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCollectiveCorrectionInvoiceEntries(int collectiveCorrectionInvoiceId)
        {
            // Each position is rounded in stages before subtracting, as in
            // QueryAggregatedCorrectionInvoiceEntries. If two member documents correct invoices A
            // and B at one VAT rate, two rows come back, one per invoice. No gross value is
            // computed.
            const string query = @"SELECT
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

            // An id with no status 'K' positions returns an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { collectiveCorrectionInvoiceId }).ToArray();
        }

        #endregion

        #endregion

        #region IXpertisCashRegistryDtoRepository

        /// <summary>
        /// Returns KASA_RAPORT rows whose DATA_ZAMKNIECIA falls on the given day, each with the
        /// filia_id of an s_filia row sharing its kasa_id. The id is RAP_ID, the key
        /// QueryCashRegistryReportItems takes.
        /// </summary>
        public XpertisRaportKasowyDto[] QueryCashRegistryReports(DateTime dateTime)
        {
            // The GROUP BY collapses identical rows, but a kasa linked to several s_filia rows
            // still yields one report row per filia_id. A kasa with no s_filia row drops the
            // report, because the join is inner.
            const string query = @"SELECT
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

            // An empty day returns an empty array.
            return _dbConnection.Query<XpertisRaportKasowyDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns the positions of one cash report where both the document and the position have
        /// status 'W', in POZ_ID order.
        /// </summary>
        public XpertisDokumentKasowyDto[] QueryCashRegistryReportItems(int cashRegistryReportId)
        {
            // kontrahent_fiks falls back to the literal '00000' when the cash document has no
            // kontrahent. The sale number and date are null for positions without DOKSP_ID.
            // filia_id comes from the sale document when present. Otherwise it is the first
            // s_filia row for the report's kasa, sorted by centrala descending, and null if that
            // kasa has no s_filia row.
            const string query = @"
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

            // A report id with no matching documents returns an empty array.
            return _dbConnection.Query<XpertisDokumentKasowyDto>(query, new { cashRegistryReportId }).ToArray();
        }

        #endregion
    }
}
