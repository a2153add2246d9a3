/*
 * Reads the data the Xpertis accounting export needs from a PostgreSQL database, running fixed SQL
 * through Dapper on one injected connection. Most document kinds come in pairs: a header query
 * that selects one day's documents as XpertisDokumentNaglowekDto rows, and an entries query that
 * sums positions per VAT rate as XpertisDokumentPozycjaDto rows. Invoices, returns, corrections
 * and purchases pass the header's id to the entries query. Receipts and receipt corrections are
 * summed per day, so both queries in those pairs take the same date. Cash registry reports are
 * read by closing date and their items by report id.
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
    /// One instance serves every export section through its six interfaces, and all of them share
    /// the same connection.
    /// </summary>
    public class XpertisDtoRepository_v4 : IXpertisDtoRepository, IXpertisInvoiceDtoRepository, IXpertisReceiptsDtoRepository, IXpertisCollectiveInvoiceCorrectionsDtoRepository, IXpertisPurchasesDtoRepository, IXpertisCashRegistryDtoRepository
    {
        /// <summary>
        /// Used by every query. This class never opens, closes or disposes it, so its lifetime
        /// belongs to whoever supplied it.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        public XpertisDtoRepository_v4(IDbConnection dbConnection)
        {
            // The connection is stored as given; all later calls run on this one object.
            _dbConnection = dbConnection;
        }

        #region Invoices
        /// <summary>
        /// Returns one row per document of kind 'F' and status 'W' issued on the given day. It
        /// skips documents whose znacznik has bit value 2 set, and documents named in
        /// id_powiazanego of a 'J' document issued that same day. A 'J' document from a later day
        /// therefore does not remove an invoice from an earlier day's export. The payment method
        /// and currency joins are inner, so a document without matching s_sposob_platnosci or
        /// s_waluta rows is dropped. Contractor, MPP and branch rows are optional.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryInvoices(DateTime dateTime)
        {
            // Dapper matches the aliases to XpertisDokumentNaglowekDto members, so renaming an
            // alias changes which member gets the value. rachunek is empty for cash methods
            // (gotowka 'T'); otherwise it is the branch account, which is NULL when no branch row
            // exists. MPP falls back to 'N'. Each GTU column joins distinct codes with commas,
            // cuts the text to 70, 25 or 6 characters, then trims commas from both ends, so a cut
            // just after a comma leaves no dangling separator. With no codes the column is NULL.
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

            // The anonymous object supplies :dateTime. date(...) is compared with the whole
            // parameter value, so pass a date with no time of day. A value such as 10:30 would
            // match no rows. Since rodzaj is fixed to 'F', the rows come sorted by podtyp and then
            // id. The result is copied into an array, which is empty when nothing matches.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the 'O'-status positions of one sales document, giving one row per procent_vat,
        /// since every other grouped column belongs to the document. Each unit price is cut by the
        /// document's skonto percentage and rounded to 2 places, then multiplied by the quantity
        /// and rounded again before summing. Example: cena 10.005, skonto 10, ilosc 3, VAT 23:
        /// 10.005 × 0.9 = 9.0045 → 9.00; net 9.00 × 3 = 27.00; gross 9.00 × 1.23 = 11.07, then
        /// 11.07 × 3 = 33.21.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedInvoiceEntries(int invoiceId)
        {
            // Gross is rounded per unit and again per position, so its sum can differ by a few
            // hundredths from net × (1 + rate). It can also differ from the vat value stored on
            // the header.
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

            // An unknown id, or a document with no 'O' positions, yields an empty array.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { invoiceId }).ToArray();
        }
        #endregion

        #region Receipts
        /// <summary>
        /// Receipts ('G') are not exported one by one. They are summed per branch, day, card flag,
        /// payment name, fiscalised flag and currency, so no document id or number is returned. The same-day
        /// 'J' exclusion as for invoices applies.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceipts(DateTime dateTime)
        {
            // Unlike invoices, no znacznik bit test is applied here. The sums use each document's
            // stored netto and vat, while QueryAggregatedReceiptEntries recomputes values from
            // positions, so the two totals can differ by rounding.
            const string query = @"SELECT
                            d.filia_id
                            ,DATE(d.data_wystawienia) AS data_wystawienia
                            ,d_sp.polcard AS czy_platnosc_karta
                            ,SUM(d.netto) AS wartosc_netto
                            ,SUM(d.vat) AS wartosc_vat
                            ,d_sp.nazwa AS platnosc_nazwa
                            ,d.zafiskalizowany
                            ,d_wal.symbol AS symbol_waluty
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
                                    AND d.doksp_id=id_powiazanego
                            )
                        GROUP BY
                            d.filia_id
                            ,DATE(d.data_wystawienia)
                            ,d_sp.polcard
                            ,d_sp.nazwa
                            ,d.zafiskalizowany
                            ,d_wal.symbol";

            // The rows carry no id, so a caller links them to entry rows by their shared grouping
            // columns, not by a key.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the same day's receipt positions with status 'O', using the QueryReceipts filters
        /// and the same two-step rounding as invoice entries. The grouping adds kurs and VAT rate,
        /// groups by payment method number instead of name, and drops zafiskalizowany. One header
        /// group can therefore match several entry rows. Two payment methods sharing a name stay
        /// separate here but are merged in the header. The columns returned by both queries are
        /// filia_id, data_wystawienia, czy_platnosc_karta and symbol_waluty.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptEntries(DateTime dateTime)
        {
            // DATE() must appear the same way in SELECT and GROUP BY for the query to be valid.
            // Since WHERE already fixes the day, it only strips the time from the returned date.
            const string query = @"SELECT
			                d.filia_id
			                ,DATE(d.data_wystawienia) AS data_wystawienia
			                ,d.kurs
			                ,d_vat.procent_vat
                            ,d_wal.symbol AS symbol_waluty
                            ,d_sp.polcard AS czy_platnosc_karta
			                ,SUM( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2 )) AS wartosc_netto
                            ,SUM( round( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 )) AS wartosc_brutto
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
			                d.filia_id
			                ,DATE(d.data_wystawienia)
                            ,d.kurs
                            ,d_vat.procent_vat
                            ,d_sp.polcard
                            ,d_sp.nr_sposobu_platnosci
                            ,d_wal.symbol";

            // Empty when the day has no matching receipts.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { dateTime }).ToArray();
        }
        #endregion

        #region Purchase
        /// <summary>
        /// Selects warehouse documents from dokument_mag with kind 'P' and status 'W' issued on the
        /// day. Their payment data is taken from sales documents linked through shared pozycja
        /// rows, meaning positions that carry both dokmag_id and doksp_id. The inner join to the
        /// CTE drops any purchase document without such a linked position. Linked sales documents
        /// that differ in payment method, dates or fiscal flag give one header row per distinct
        /// combination, because the CTE's GROUP BY only removes exact repeats.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryPurchaseInvoices(DateTime dateTime)
        {
            // The CTE's comma-separated FROM list with WHERE equalities is a plain inner join. The
            // GTU subqueries here use warehouse ids (p.dokmag_id, gd.dok_id = d.dokmag_id) and
            // split on 'MK', 'VAT_RR' and 'WEW' instead of the sales list. This query has no 'J'
            // exclusion and no znacznik test.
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

            // Sorted by dokmag_id, so several rows for one document sit next to each other.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Takes a dokmag_id, as returned by QueryPurchaseInvoices, not a doksp_id. Sums every
        /// position of that document per VAT rate, with no status filter and no skonto. Each line
        /// is price × quantity rounded to 2 places before summing. Example: 3 × 1.333 = 3.999 →
        /// 4.00, plus 2 × 0.125 = 0.25, giving 4.25. Only the net value is returned; DTO members
        /// with no matching column keep their default values.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedPurchaseInvoiceEntries(int purchaseInvoiceId)
        {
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

            // Empty for an unknown id or a document without positions.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { purchaseInvoiceId }).ToArray();
        }
        #endregion

        #region Return
        /// <summary>
        /// Same columns as QueryInvoices plus nr_fakt_dostawcy, for documents of kind 'Z' and
        /// status 'W'. The same-day 'J' exclusion applies, but there is no znacznik test. Rows are
        /// sorted by id only.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReturnToSupplierInvoices(DateTime dateTime)
        {
            // GTU columns read sales positions and split on 'RO', 'WEW' and 'FP', as for invoices.
            // nr_fakt_dostawcy is read from the sales document itself.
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

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums the 'O'-status positions of one 'Z' document per VAT rate as price × quantity
        /// rounded to 2 places. No skonto is applied and only net is returned. The inner join to
        /// artykul selects no columns; it only drops positions whose art_id has no article row.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReturnToSupplierInvoiceEntries(int returnInvoiceId)
        {
            // numer_faktury is this document's own number, and nr_fakt_dostawcy comes from the
            // same row. Both are constant within the result.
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

            // Empty when the document has no 'O' positions.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { returnInvoiceId }).ToArray();
        }
        #endregion

        #region Correction
        /// <summary>
        /// Returns documents of kind 'K' and status 'W' issued on the day. The inner join to dkor
        /// through id_powiazanego drops any correction whose linked document does not exist. That
        /// linked document's number becomes numer_dokumentu_korygowanego. No 'J' exclusion or
        /// znacznik test applies. netto and vat are the stored document values, not sums of
        /// positions.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCorrectionInvoices(DateTime dateTime)
        {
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

            // Sorted by id; rodzaj is fixed, so the first sort key has no effect.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Sums only 'K'-status positions of one correction. Each position contributes its after
        /// value minus its before value (cena, ilosc vs cena_przed, ilosc_przed), both with skonto
        /// and two-step rounding. A reduction therefore gives a negative amount. Example with
        /// skonto 0 and VAT 23: before 5 × 4.00 = 20.00, after 2 × 4.00 = 8.00, net −12.00. Gross:
        /// 4.92 × 2 = 9.84 minus 4.92 × 5 = 24.60, giving −14.76.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCorrectionInvoiceEntries(int correctionInvoiceId)
        {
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

            // Empty when the correction has no 'K' positions.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { correctionInvoiceId }).ToArray();
        }
        #endregion Correction

        #region CorrectionReceipt
        /// <summary>
        /// Sums kind 'T' documents per branch, day, card flag, currency, payment name and fiscal
        /// flag, matching the receipt grouping. Unlike receipts, there is no 'J' exclusion. Values
        /// are the documents' stored netto and vat.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceiptCorrections(DateTime dateTime)
        {
            const string query = @"SELECT
                            d.filia_id
                            ,DATE(d.data_wystawienia) as data_wystawienia
                            ,d_sp.polcard as czy_platnosc_karta
                            ,SUM(d.netto) as wartosc_netto
                            ,SUM(d.vat) as wartosc_vat
                            ,d_wal.symbol as symbol_waluty
                            ,d_sp.nazwa AS platnosc_nazwa
                            ,d.zafiskalizowany
                        FROM dokument_sp d 
                            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        WHERE date(d.data_wystawienia)= :dateTime
	                        and d.rodzaj='T'
	                        and d.status='W'
                        GROUP BY 
                             d.filia_id
                            ,DATE(d.data_wystawienia)
                            ,d_sp.polcard
                            ,d_wal.symbol
                            ,d_sp.nazwa
                            ,d.zafiskalizowany";

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Entry counterpart of QueryReceiptCorrections, keyed by the same date. It sums
        /// after-minus-before values of 'K' positions with the same rounding as correction
        /// invoices. It groups additionally by kurs, VAT rate and payment method number. Unlike
        /// QueryAggregatedReceiptEntries, it also returns platnosc_nazwa, so rows can be matched to
        /// headers by name as well.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptCorrectionEntries(DateTime dateTime)
        {
            const string query = @"SELECT
			                d.filia_id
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
			                d.filia_id
			                ,DATE(d.data_wystawienia)
                            ,d.kurs
                            ,d_vat.procent_vat
                            ,d_sp.polcard
                            ,d_sp.nr_sposobu_platnosci
                            ,d_wal.symbol
                            ,d_sp.nazwa";

            // Empty when no 'T' document with 'K' positions exists for the day.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { dateTime }).ToArray();
        }
        #endregion

        #region CollectiveCorrection
        /// <summary>
        /// Rows come from each dokument_sp document attached to a korekta_zbiorcza issued on the
        /// day. A collective correction covering three documents yields three rows with the same
        /// id, number and kz totals, kept together by the sort. kurs is fixed to 0. Totals come
        /// from kz, with netto_pln and vat_pln in the _waluta_domyslna members. czy_skonto is
        /// kz.rodzaj_zb as stored. Member documents may be issued on any day; only their status 'W'
        /// is checked.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCollectiveCorrectionInvoices(DateTime dateTime)
        {
            // GTU codes, payment method, contractor and MPP are read from each member document, so
            // they can differ between rows of one collective correction. The inner join to dkor
            // drops members whose id_powiazanego does not point to an existing document.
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

            // Sorted by zbiorcza_id only; member order within one collective correction is not
            // fixed.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Takes a zbiorcza_id and sums the 'K' positions of all its member documents. Each amount
        /// is after minus before, with skonto and two-step rounding, net only. Rows are split per
        /// corrected document (id_powiazanego), VAT rate, branch, currency and kurs. numer_faktury
        /// is the collective correction's number, repeated on every row. id_powiazanego is the only
        /// column that tells the corrected documents apart.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCollectiveCorrectionInvoiceEntries(int collectiveCorrectionInvoiceId)
        {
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

            // Empty when no member document has 'K' positions.
            return _dbConnection.Query<XpertisDokumentPozycjaDto>(query, new { collectiveCorrectionInvoiceId }).ToArray();
        }
        #endregion CollectiveCorrection

        #region CashRegistry
        /// <summary>
        /// Returns reports whose DATA_ZAMKNIECIA falls on the given day, so reports without a
        /// closing date never match. The inner join to s_filia by kasa_id gives one row per branch
        /// using that register. A report on a register with no branch row is dropped. Because GROUP
        /// BY covers every selected column, it only collapses identical rows.
        /// </summary>
        public XpertisRaportKasowyDto[] QueryCashRegistryReports(DateTime dateTime)
        {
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

            // A report tied to two branches appears twice here with the same id. Its items would
            // be read twice if each row is passed on.
            return _dbConnection.Query<XpertisRaportKasowyDto>(query, new { dateTime }).ToArray();
        }

        /// <summary>
        /// Returns one row per position of one report, where both document and position have status
        /// 'W', sorted by POZ_ID. kontrahent_fiks becomes '00000' when the document has no
        /// contractor. The sales document number and date are NULL when a position has no linked
        /// sales document. filia_id then falls back to one branch using the report's register,
        /// taking the first one by centrala descending. In PostgreSQL, NULL centrala values come
        /// first in descending order.
        /// </summary>
        public XpertisDokumentKasowyDto[] QueryCashRegistryReportItems(int cashRegistryReportId)
        {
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

            // Empty for an unknown report id or a report with no active positions.
            return _dbConnection.Query<XpertisDokumentKasowyDto>(query, new { cashRegistryReportId }).ToArray();
        }
        #endregion CashRegistry
    }
}
