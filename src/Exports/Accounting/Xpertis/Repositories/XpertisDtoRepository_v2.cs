/*
 * Reads one day's accounting documents from the database for export to Xpertis, running Dapper SQL
 * queries over one shared connection. Most document kinds come as a pair of methods: a header
 * query that takes a date, and an entries query that sums line items per VAT rate. Sales invoices,
 * purchase invoices, returns, corrections and collective corrections key their entries by an id
 * taken from the header rows. Receipts and receipt corrections are summed per branch and day, so
 * both of their calls take the same date instead. Cash registry reports follow the same
 * header-then-items pattern with their own DTOs, and the class holds no state besides the injected
 * connection.
 */
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories;
using System;
using System.Data;
using System.Linq;
using Dapper;

namespace SelroTro.MotoDB.Exports.Accounting.Xpertis.Repositories
{
    /// <summary>
    /// One class implements all six repository interfaces, so one instance with one connection can
    /// serve every export step. Header rows of every kind map to XpertisDokumentNaglowekDto and
    /// entry rows to XpertisDokumentPozycjaDto; columns a query does not select are left unset on
    /// the DTO.
    /// </summary>
    public class XpertisDtoRepository_v2 : IXpertisDtoRepository, IXpertisInvoiceDtoRepository, IXpertisReceiptsDtoRepository, IXpertisCollectiveInvoiceCorrectionsDtoRepository, IXpertisPurchasesDtoRepository, IXpertisCashRegistryDtoRepository
    {
        /// <summary>
        /// The connection is injected and never opened, closed or disposed here, so its owner
        /// controls its lifetime. Dapper opens a closed connection for each call and closes it
        /// again afterwards.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        /// <summary>
        /// Stores the connection as given; a null connection only fails later, on the first query.
        /// </summary>
        public XpertisDtoRepository_v2(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Returns the sales invoices (rodzaj 'F', status 'W') issued on the calendar day of
        /// dateTime. Each returned id is what QueryAggregatedInvoiceEntries expects. An empty array
        /// means nothing matched.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryInvoices(DateTime dateTime)
        {
            // date(d.data_wystawienia) drops the time of day, so every invoice issued at any hour
            // of that day matches. The bit test on znacznik leaves out invoices with bit value 2
            // set. The NOT EXISTS leaves out invoices that a 'J' document from the same day points
            // at through id_powiazanego. LEFT JOINs keep invoices that have no contractor or no
            // dokument_mpp row, and COALESCE then makes MPP 'N'. In each GTU subquery, LEFT cuts
            // the joined codes to 70, 25 or 6 characters, and BTRIM removes a comma left at either
            // end. For example, if the first 70 characters end in ',', that comma is dropped,
            // while a cut inside a code keeps the partial code. A document with no codes gets
            // NULL. The same codes ('RO', 'WEW', 'FP') are split between GTU_Invoice and
            // GTU_InvoiceType, so no code lands in both.
            var sql = @"SELECT
                      d.doksp_id as id
                    , d.numer
                    , d.filia_id
                    , d.data_wystawienia
                    , d.data_transakcji
                    , d.termin_platnosci
                    , k.fiks as kontrahent_fiks
                    , k.rodzaj_kraj as kontrahent_rodzaj
                    , d_sp.polcard as czy_platnosc_karta
                    , d_sp.gotowka as czy_platnosc_gotowka
                    , d.kurs
                    , d.netto as wartosc_netto
                    , d.vat as wartosc_vat
                    , d_wal.symbol as symbol_waluty
                    , COALESCE(dmpp.mpp, 'N') AS MPP
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                        FROM artykul a
                        JOIN pozycja p ON a.art_id = p.art_id
                        WHERE p.doksp_id = d.doksp_id ) AS GTU_InvoiceItems
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod NOT IN ('RO', 'WEW', 'FP')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod IN ('RO', 'WEW', 'FP')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                    from dokument_sp d 
                        JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        left outer join kontrahent k on d.kontr_id=k.kontr_id
                        LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.doksp_id 
                    where date(d.data_wystawienia)= :dateTime
	                    and d.rodzaj='F'
	                    and d.status='W'
	                    and (d.znacznik & 2) <> 2
	                    and not exists (select 1 from dokument_sp where rodzaj='J' and date(data_wystawienia)=:dateTime and d.doksp_id=id_powiazanego)
                    order by d.rodzaj, d.podtyp, d.doksp_id";

            // The anonymous object's property name must match the :dateTime placeholder, because
            // Dapper binds parameters by name.
            var args = new
            {
                dateTime
            };

            // Dapper maps each column to the DTO member of the same name, so the SQL aliases
            // decide which member each value fills. ToArray returns the rows already fetched, in
            // the order the SQL gives.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns one row per VAT rate of one sales invoice, built from its items with status 'O'.
        /// If the id does not exist or has no such items, the result is an empty array.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedInvoiceEntries(int invoiceId)
        {
            // Each item is rounded in stages: the discounted unit price to 2 places, then price
            // times quantity to 2 places, and only then are items summed. Gross uses the rounded
            // discounted price times (1 + rate/100), rounded again. For example, cena 19.99,
            // skonto 10, ilosc 3 and VAT 23 give 17.99 net per unit and 53.97 net. Gross gives
            // 22.13 per unit and 66.39 in total. The other group keys come from the one document,
            // so only procent_vat splits the rows. The outer select then drops doksp_id.
            var sql = @"select
     numer as numer_faktury
    ,filia_id
	,procent_vat
	,wartosc_netto
    ,wartosc_brutto
	,kurs
    ,symbol_waluty
    ,sposob_przelicz as sposob_przeliczania
from
	(
		select
			d.doksp_id
            ,d.filia_id
			,d.numer
			,d.kurs
			,d_vat.procent_vat
            ,d_wal.symbol as symbol_waluty
			,sum( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2 )) as wartosc_netto
            ,sum( round( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 )) as wartosc_brutto
            ,d.sposob_przelicz
		from
			pozycja p join dokument_sp d on p.doksp_id = d.doksp_id
            join s_stawka_vat d_vat on	p.nr_stawki_vat = d_vat.nr_stawki_vat
            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
		where
			p.doksp_id = :invoiceId
			and p.status = 'O'
		group by
			d.doksp_id
            ,d.filia_id
            ,d_wal.symbol
			,d.kurs
			,d_vat.procent_vat
            ,d.sposob_przelicz
	) g";

            var args = new
            {
                invoiceId
            };

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, args).ToArray();
        }

        /// <summary>
        /// The result rows carry no id, so the matching entries come from
        /// QueryAggregatedReceiptEntries called with the same date, not from a per-document lookup.
        /// Two currencies or card flags on one branch and day make separate rows.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceipts(DateTime dateTime)
        {
            // Receipts ('G') are not exported one by one: they are summed per branch, day, card
            // flag and currency, so rows carry no id or number. The same-day 'J' exclusion as for invoices
            // applies.
            var sql = @"SELECT
                    d.filia_id
                    , DATE(d.data_wystawienia) as data_wystawienia
                    , d_sp.polcard as czy_platnosc_karta
                    , SUM(d.netto) as wartosc_netto
                    , SUM(d.vat) as wartosc_vat
                    , d_wal.symbol as symbol_waluty
                    from dokument_sp d 
                        JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty

                    where date(d.data_wystawienia) = :dateTime
                        and d.rodzaj='G'
                        and d.status='W'
                        and not exists (select 1 from dokument_sp where rodzaj='J' and date(data_wystawienia) = :dateTime and d.doksp_id=id_powiazanego)
                    group by 
                        d.filia_id
                    , DATE(d.data_wystawienia)
                    , d_sp.polcard
                    , d_wal.symbol";

            var args = new
            {
                dateTime
            };

            // An empty array means no receipts matched that day.
            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns per-VAT-rate sums of item lines (status 'O') from all of the day's receipts. It
        /// uses the same document filter as QueryReceipts, so its rows add up to those header
        /// groups.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptEntries(DateTime dateTime)
        {
            // The inner query also groups by kurs and by nr_sposobu_platnosci, neither of which is
            // in the header grouping. So one header group can split into several entry rows. For
            // example, two payment methods that share the same polcard value give two rows with
            // identical visible keys, because the outer select drops nr_sposobu_platnosci.
            // Per-item rounding matches QueryAggregatedInvoiceEntries.
            var sql = @"select
    filia_id
    ,data_wystawienia
	,procent_vat
	,wartosc_netto
    ,wartosc_brutto
	,kurs
	,polcard as czy_platnosc_karta
    ,symbol_waluty
from
	(
		select
			 d.filia_id
			,DATE(d.data_wystawienia) as data_wystawienia
			,d.kurs
			,d_vat.procent_vat
            ,d_wal.symbol as symbol_waluty
            ,d_sp.polcard
			,sum( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2 )) as wartosc_netto
            ,sum( round( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 )) as wartosc_brutto
		from
			pozycja p join dokument_sp d on p.doksp_id = d.doksp_id
            join s_stawka_vat d_vat on	p.nr_stawki_vat = d_vat.nr_stawki_vat
            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
		where date(d.data_wystawienia)= :dateTime			
           	and d.rodzaj='G'
	        and d.status='W'
	        and not exists (select 1 from dokument_sp where rodzaj='J' and date(data_wystawienia)= :dateTime and d.doksp_id=id_powiazanego)
            AND p.status = 'O'
		group by
			d.filia_id
			,DATE(d.data_wystawienia)
            ,d.kurs
            ,d_vat.procent_vat
            ,d_sp.polcard
            ,d_sp.nr_sposobu_platnosci
            ,d_wal.symbol
	) g";

            var args = new
            {
                dateTime
            };

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns warehouse documents of rodzaj 'P' with status 'W' issued that day, as
        /// purchase-invoice headers. The id here is dokmag_id, which is what
        /// QueryAggregatedPurchaseInvoiceEntries expects.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryPurchaseInvoices(DateTime dateTime)
        {
            // A warehouse document has no payment method of its own. The CTE reaches one through
            // its items: pozycja links each item to a dokument_sp, whose payment method, due date
            // and transaction date are taken. Grouping by dokmag_id together with those columns
            // gives one CTE row for each distinct combination. So if the items lead to sales
            // documents with different payment data, the same document appears in several result
            // rows. The inner join to the CTE drops documents whose items link to no dokument_sp.
            // The GTU code split uses 'MK', 'VAT_RR' and 'WEW', not the sales set, and items are
            // matched through dokmag_id.
            var sql = @"with temp_sposob_platnosci as (
                    select p.dokmag_id 
                    , sp.polcard
                    , sp.gotowka
                    , dsp.termin_platnosci
                    , dsp.data_transakcji
                    from 
	                    dokument_sp dsp,
	                    dokument_mag dmag,
	                    pozycja p,
	                    s_sposob_platnosci sp
	                    where  p.doksp_id=dsp.doksp_id 
	                    and p.dokmag_id=dmag.dokmag_id
	                    and dmag.rodzaj = 'P'
	                    and dmag.status = 'W'
	                    and date(dmag.data_wystawienia) = :dateTime
	                    and dsp.nr_sposobu_platnosci=sp.nr_sposobu_platnosci 
	                    group by p.dokmag_id 
                    , sp.polcard
                    , sp.gotowka
                    , dsp.termin_platnosci
                    , dsp.data_transakcji
                    )
                    select
                    d.dokmag_id as id
                    , d.numer
                    , d.filia_id
                    , d.data_wystawienia
                    , tsp.data_transakcji
                    , tsp.termin_platnosci
                    , k.fiks as kontrahent_fiks
                    , k.rodzaj_kraj as kontrahent_rodzaj
                    , tsp.polcard as czy_platnosc_karta
                    , tsp.gotowka as czy_platnosc_gotowka
                    , d.kurs
                    , d.netto as wartosc_netto
                    , d.vat as wartosc_vat
                    , d_wal.symbol as symbol_waluty
                    , d.nr_fakt_dostawcy
                    , COALESCE(dmpp.mpp, 'N') AS MPP
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                        FROM artykul a
                        JOIN pozycja p ON a.art_id = p.art_id
                        WHERE p.dokmag_id = d.dokmag_id ) AS GTU_InvoiceItems
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.dokmag_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod NOT IN ('MK', 'VAT_RR', 'WEW')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.dokmag_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod IN ('MK', 'VAT_RR', 'WEW')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                    from dokument_mag d 
	                    join temp_sposob_platnosci tsp on d.dokmag_id = tsp.dokmag_id
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        left outer join kontrahent k on d.kontr_id=k.kontr_id
                        LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.dokmag_id 
                    where date(d.data_wystawienia) = :dateTime
	                    and d.rodzaj='P'
	                    and d.status='W'
                    order by d.dokmag_id";

            var args = new
            {
                dateTime
            };

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns per-VAT-rate net sums for one warehouse document id, taken from
        /// QueryPurchaseInvoices.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedPurchaseInvoiceEntries(int purchaseInvoiceId)
        {
            // Net per item is just round(cena * ilosc, 2), with no discount, and no gross column
            // is computed. Unlike the sales queries, there is no filter on item status, so every
            // item of the document is counted. nr_fakt_dostawcy comes along so each rate row
            // carries the supplier's invoice number.
            var sql = @"select
	filia_id
	,nr_fakt_dostawcy
	,procent_vat
	,wartosc_netto
	,kurs
    ,symbol_waluty
from
	(
		select
			d.filia_id
			,d.nr_fakt_dostawcy
			,d.kurs
			,d_vat.procent_vat
            ,d_wal.symbol as symbol_waluty
			,sum( round(p.cena * p.ilosc, 2)) as wartosc_netto
		from
			pozycja p
			join dokument_mag d on p.dokmag_id = d.dokmag_id
			JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
			join s_stawka_vat d_vat on p.nr_stawki_vat = d_vat.nr_stawki_vat
		where
			d.dokmag_id = :purchaseInvoiceId
			
		group by
		     d.filia_id
			,d.nr_fakt_dostawcy
			,d.kurs
            ,d_vat.procent_vat
            ,d_wal.symbol
	) g";

            var args = new
            {
                purchaseInvoiceId
            };

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns returns to supplier, that is dokument_sp rows of rodzaj 'Z' with status 'W'
        /// issued that day. They use the same 'J' exclusion, joins and GTU columns as
        /// QueryInvoices, plus nr_fakt_dostawcy.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReturnToSupplierInvoices(DateTime dateTime)
        {
            // There is no znacznik bit test here, so rodzaj 'Z' documents are not filtered by that
            // flag. The rows are ordered by doksp_id alone.
            var sql = @"select
                    d.doksp_id as id
                    , d.numer
                    , d.filia_id
                    , d.data_wystawienia
                    , d.data_transakcji
                    , d.termin_platnosci
                    , k.fiks as kontrahent_fiks
                    , k.rodzaj_kraj as kontrahent_rodzaj
                    , d_sp.polcard as czy_platnosc_karta
                    , d_sp.gotowka as czy_platnosc_gotowka
                    , d.kurs
                    , d.netto as wartosc_netto
                    , d.vat as wartosc_vat
                    , d_wal.symbol as symbol_waluty
                    , d.nr_fakt_dostawcy
                    , COALESCE(dmpp.mpp, 'N') AS MPP
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                        FROM artykul a
                        JOIN pozycja p ON a.art_id = p.art_id
                        WHERE p.doksp_id = d.doksp_id ) AS GTU_InvoiceItems
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod NOT IN ('RO', 'WEW', 'FP')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod IN ('RO', 'WEW', 'FP')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                    from dokument_sp d 
	                    join s_sposob_platnosci d_sp on d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        left outer join kontrahent k on d.kontr_id=k.kontr_id
                        LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.doksp_id 
                    where date(d.data_wystawienia)= :dateTime
	                    and d.rodzaj='Z'
	                    and d.status='W'
                        and not exists (select 1 from dokument_sp where rodzaj='J' and date(data_wystawienia)=:dateTime and d.doksp_id=id_powiazanego)
                    order by d.doksp_id";

            var args = new
            {
                dateTime
            };

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns per-VAT-rate net sums for one return document, counting only items with status
        /// 'O'.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReturnToSupplierInvoiceEntries(int returnInvoiceId)
        {
            // Net per item is round(cena * ilosc, 2), with no skonto applied, unlike the sales
            // invoice entries, and no gross is computed. For example, cena 4.335 and ilosc 2 give
            // 8.67.
            var sql = @"select
     numer as numer_faktury
    ,nr_fakt_dostawcy
    ,filia_id
	,procent_vat
	,wartosc_netto
	,kurs
    ,symbol_waluty
from
	(
		select
			d.doksp_id
            ,d.filia_id
			,d.numer
            ,d.nr_fakt_dostawcy
			,d.kurs
			,d_vat.procent_vat
            ,d_wal.symbol as symbol_waluty
			,sum( round(p.cena * p.ilosc,2) ) as wartosc_netto
		from
			pozycja p join dokument_sp d on p.doksp_id = d.doksp_id
            join s_stawka_vat d_vat on	p.nr_stawki_vat = d_vat.nr_stawki_vat
            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
		where
			p.doksp_id = :returnInvoiceId
			and p.status = 'O'
		group by
			d.doksp_id
            ,d.filia_id
            ,d.nr_fakt_dostawcy
            ,d_wal.symbol
			,d.kurs
			,d_vat.procent_vat
	) g";

            var args = new
            {
                returnInvoiceId
            };

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns correction documents of rodzaj 'K' with status 'W' issued that day, each with
        /// the number of the document it corrects.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCorrectionInvoices(DateTime dateTime)
        {
            // The inner join to dkor through id_powiazanego leaves out any correction whose linked
            // document is missing. No 'J' exclusion or znacznik test is applied. Because rodzaj is
            // fixed to 'K', the ORDER BY works in practice on doksp_id alone.
            var sql = @"SELECT
                     d.doksp_id as id
                    , d.numer
                    , d.filia_id
                    , d.data_wystawienia
                    , d.data_transakcji
                    , d.termin_platnosci
                    , k.fiks as kontrahent_fiks
                    , k.rodzaj_kraj as kontrahent_rodzaj
                    , d_sp.polcard as czy_platnosc_karta
                    , d_sp.gotowka as czy_platnosc_gotowka
                    , d.kurs
                    , d.netto as wartosc_netto
                    , d.vat as wartosc_vat
                    , d_wal.symbol as symbol_waluty
                    , dkor.numer as numer_dokumentu_korygowanego
                    , COALESCE(dmpp.mpp, 'N') AS MPP
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                        FROM artykul a
                        JOIN pozycja p ON a.art_id = p.art_id
                        WHERE p.doksp_id = d.doksp_id ) AS GTU_InvoiceItems
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod NOT IN ('RO', 'WEW', 'FP')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod IN ('RO', 'WEW', 'FP')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                    from dokument_sp d 
                        JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        JOIN dokument_sp dkor ON d.id_powiazanego=dkor.doksp_id
                        left outer join kontrahent k on d.kontr_id=k.kontr_id
                        LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.doksp_id 
                    where date(d.data_wystawienia)= :dateTime
	                    and d.rodzaj='K'
	                    and d.status='W'
                    order by d.rodzaj, d.doksp_id";

            var args = new
            {
                dateTime
            };

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns per-VAT-rate net and gross changes for one correction document, using only items
        /// with status 'K'.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCorrectionInvoiceEntries(int correctionInvoiceId)
        {
            // Each item adds the value after correction minus the value before it, where
            // cena_przed and ilosc_przed hold the earlier figures. Both sides are rounded in the
            // same stages as in the invoice entries. For example, with skonto 0, an item changed
            // from 5 × 10.00 to 3 × 10.00 adds 30.00 - 50.00 = -20.00 to the net. Results can
            // therefore be negative or zero.
            var sql = @"select
     numer as numer_faktury
    ,filia_id
	,procent_vat
	,wartosc_netto
    ,wartosc_brutto
	,kurs
    ,symbol_waluty
    ,sposob_przelicz as sposob_przeliczania
from
	(
		select
			d.doksp_id
            ,d.filia_id
			,d.numer
			,d.kurs
			,d_vat.procent_vat
            ,d_wal.symbol as symbol_waluty
            ,d.sposob_przelicz
			,sum( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2) - round( round( p.cena_przed * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc_przed, 2 )) as wartosc_netto
            ,sum( round( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 ) - round( round( round( p.cena_przed * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc_przed, 2 )) as wartosc_brutto
		from
			pozycja p join dokument_sp d on p.doksp_id = d.doksp_id
            join s_stawka_vat d_vat on	p.nr_stawki_vat = d_vat.nr_stawki_vat
            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
		where
			p.doksp_id = :correctionInvoiceId
			and p.status = 'K'
		group by
			d.doksp_id
            ,d.sposob_przelicz
            ,d.filia_id
            ,d_wal.symbol
			,d.kurs
			,d_vat.procent_vat
	) g";

            var args = new
            {
                correctionInvoiceId
            };

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Sums receipt corrections (rodzaj 'T', status 'W') per branch, day, card flag and
        /// currency, in the same way as QueryReceipts. No 'J' exclusion is applied here.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceiptCorrections(DateTime dateTime)
        {
            var sql = @"SELECT
                      d.filia_id
                    , DATE(d.data_wystawienia) as data_wystawienia
                    , d_sp.polcard as czy_platnosc_karta
                    , SUM(d.netto) as wartosc_netto
                    , SUM(d.vat) as wartosc_vat
                    , d_wal.symbol as symbol_waluty
                    from dokument_sp d 
                        JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty

                    where date(d.data_wystawienia)= :dateTime
	                    and d.rodzaj='T'
	                    and d.status='W'
                    group by 
                     d.filia_id
                    , DATE(d.data_wystawienia)
                    , d_sp.polcard
                    , d_wal.symbol ";

            var args = new
            {
                dateTime
            };

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns per-VAT-rate differences for the day's receipt corrections. It matches the
        /// QueryReceiptCorrections filter and uses the after-minus-before item formula of
        /// QueryAggregatedCorrectionInvoiceEntries.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptCorrectionEntries(DateTime dateTime)
        {
            // As with receipt entries, the extra grouping by kurs and nr_sposobu_platnosci can
            // split one header group into several rows with the same visible keys. In the net
            // expression skonto is written without the d. prefix, but it resolves to the same
            // column because only dokument_sp has it.
            var sql = @"select
    filia_id
    ,data_wystawienia
	,procent_vat
	,wartosc_netto
    ,wartosc_brutto
	,kurs
	,polcard as czy_platnosc_karta
    ,symbol_waluty
from
	(
		select
			 d.filia_id
			,DATE(d.data_wystawienia) as data_wystawienia
			,d.kurs
			,d_vat.procent_vat
            ,d_wal.symbol as symbol_waluty
            ,d_sp.polcard
			,sum( round(round(p.cena*(1-skonto/100),2) * p.ilosc, 2) - round(round(p.cena_przed * (1-skonto/100), 2) * p.ilosc_przed, 2)) as wartosc_netto
            ,sum( round( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc, 2 ) - round( round( round( p.cena_przed * ( 1 - d.skonto / 100 ), 2 ) * (1+procent_vat/100), 2) * p.ilosc_przed, 2 )) as wartosc_brutto
		from
			pozycja p join dokument_sp d on p.doksp_id = d.doksp_id
            join s_stawka_vat d_vat on	p.nr_stawki_vat = d_vat.nr_stawki_vat
            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
            JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
		where date(d.data_wystawienia)= :dateTime			
           	and d.rodzaj = 'T'
	        and d.status = 'W'
            AND p.status = 'K'
		group by
			d.filia_id
			,DATE(d.data_wystawienia)
            ,d.kurs
            ,d_vat.procent_vat
            ,d_sp.polcard
            ,d_sp.nr_sposobu_platnosci
            ,d_wal.symbol
	) g";

            var args = new
            {
                dateTime
            };

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns collective corrections issued that day, matched by
        /// korekta_zbiorcza.data_wystawienia, with their totals in the document currency and in the
        /// default currency.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCollectiveCorrectionInvoices(DateTime dateTime)
        {
            // The query does not group, so it returns one row for each member dokument_sp with
            // status 'W'. A collective correction with three member documents therefore comes back
            // three times with the same id, but each row has its own linked document number, MPP
            // and GTU codes. kurs is the constant 0, and the *_waluta_domyslna columns carry the
            // netto_pln and vat_pln totals. rodzaj_zb is passed through as czy_skonto. The inner
            // join to dkor drops members that have no linked document.
            var sql = @"SELECT
                     kz.zbiorcza_id as id
                    ,kz.numer
                    , kz.filia_id
                    , kz.data_wystawienia
                    , kz.termin_platnosci
                    , k.fiks as kontrahent_fiks
                    , k.rodzaj_kraj as kontrahent_rodzaj
                    , d_sp.polcard as czy_platnosc_karta
                    , d_sp.gotowka as czy_platnosc_gotowka
                    , 0 as kurs
                    , kz.netto as wartosc_netto
                    , kz.vat as wartosc_vat
                    , kz.netto_pln as wartosc_netto_waluta_domyslna
                    , kz.vat_pln as wartosc_vat_waluta_domyslna
                    , d_wal.symbol as symbol_waluty
                    , dkor.numer as numer_dokumentu_korygowanego
                    , kz.rodzaj_zb as czy_skonto
                    , COALESCE(dmpp.mpp, 'N') AS MPP
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT a.kod_gtu, ','), 70)), ',')
                        FROM artykul a
                        JOIN pozycja p ON a.art_id = p.art_id
                        WHERE p.doksp_id = d.doksp_id ) AS GTU_InvoiceItems
                    , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 25)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod NOT IN ('RO', 'WEW', 'FP')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_Invoice
                   , (SELECT BTRIM ((LEFT(string_agg( DISTINCT gd.kod, ','), 6)), ',')
    			                    FROM mbiz.gtu_dokument gd 
    			                    WHERE gd.dok_id = d.doksp_id AND gd.rodzaj = d.rodzaj 
                                        AND gd.kod IN ('RO', 'WEW', 'FP')
    			                    GROUP BY gd.dok_id, gd.rodzaj ) AS GTU_InvoiceType
                    from dokument_sp d 
                        JOIN korekta_zbiorcza kz ON d.zbiorcza_id = kz.zbiorcza_id
                        JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
                        JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
                        JOIN dokument_sp dkor ON d.id_powiazanego=dkor.doksp_id
                        left outer join kontrahent k on d.kontr_id=k.kontr_id
                        LEFT JOIN dokument_mpp dmpp ON dmpp.dok_id = d.doksp_id 
                    where date(kz.data_wystawienia)= :dateTime
                        AND d.zbiorcza_id = kz.zbiorcza_id
	                    and d.status='W'
                    order by kz.zbiorcza_id";

            var args = new
            {
                dateTime
            };

            return _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns per-VAT-rate net changes over every member document of one collective
        /// correction, given its zbiorcza_id.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCollectiveCorrectionInvoiceEntries(int collectiveCorrectionInvoiceId)
        {
            // Grouping by id_powiazanego keeps the differences of each corrected document apart.
            // So a collective correction over two documents that both use 23% VAT gives two 23%
            // rows under the same kz.numer. Items must have status 'K', and the after-minus-before
            // rounding matches the correction entries. No gross is computed.
            var sql = @"select
     numer as numer_faktury
    ,filia_id
	,procent_vat
	,wartosc_netto
	,kurs
    ,symbol_waluty
from
	(
		select
            kz.numer
			,d.id_powiazanego
            ,d.filia_id
			,d.kurs
			,d_vat.procent_vat
            ,d_wal.symbol as symbol_waluty
			,sum( round( round( p.cena * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc, 2) - round( round( p.cena_przed * ( 1 - d.skonto / 100 ), 2 ) * p.ilosc_przed, 2 )) as wartosc_netto
		from
			pozycja p join dokument_sp d on p.doksp_id = d.doksp_id
            join korekta_zbiorcza kz ON d.zbiorcza_id = kz.zbiorcza_id
            join s_stawka_vat d_vat on	p.nr_stawki_vat = d_vat.nr_stawki_vat
            JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
		where
			d.zbiorcza_id = :collectiveCorrectionInvoiceId
			and p.status = 'K'
		group by
             kz.numer
			,d.id_powiazanego
            ,d.filia_id
            ,d_wal.symbol
			,d.kurs
			,d_vat.procent_vat
	) g";

            var args = new
            {
                collectiveCorrectionInvoiceId
            };

            return _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns the cash registry reports closed on the calendar day of dateTime, with the
        /// branch that uses each report's till.
        /// </summary>
        public XpertisRaportKasowyDto[] QueryCashRegistryReports(DateTime dateTime)
        {
            // The join to s_filia on kasa_id, together with grouping by filia_id, gives one row
            // per report and branch. So if several branches share one till, the same report id
            // appears once for each of them. A report whose till matches no branch is left out.
            var sql = @"SELECT
	                        kr.RAP_ID as id
	                        ,kr.NUMER as numer_raportu_kasowego
	                        ,kr.DATA_OTWARCIA
	                        ,kr.DATA_ZAMKNIECIA
	                        ,kr.kasa_id
                        ,sf.filia_id
from
	mbiz.KASA_RAPORT kr join mbiz.s_filia sf on kr.kasa_id = sf.kasa_id
                        where
	                        date(kr.DATA_ZAMKNIECIA)=:dateTime
                        group by 
                        kr.rap_id
                        ,kr.numer
                        ,kr.data_otwarcia
                        ,kr.data_zamkniecia
                        ,kr.kasa_id
,filia_id";

            var args = new
            {
                dateTime
            };

            return _dbConnection.Query<XpertisRaportKasowyDto>(sql, args).ToArray();
        }

        /// <summary>
        /// Returns the items of one cash report, as each item line (status 'W') of each cash
        /// document (status 'W') in it, ordered by POZ_ID.
        /// </summary>
        public XpertisDokumentKasowyDto[] QueryCashRegistryReportItems(int cashRegistryReportId)
        {
            // The LEFT JOINs keep items that have no contractor or no sales document. A missing
            // contractor gives kontrahent_fiks '00000', and the sales-document columns are then
            // NULL. When there is no sales document to supply filia_id, the subquery takes a
            // branch using the report's till, ordered by centrala descending with LIMIT 1, so the
            // result is still one row. This can still be NULL if no branch uses that till.
            var sql = @"
SELECT
    KR.NUMER as numer_raportu_kasowego
    ,KR.kasa_id
    ,DOK.NUMER as numer_dokumentu_kasowego
    ,coalesce(KONTR.FIKS,'00000') as kontrahent_fiks
    ,DOKSP.NUMER as numer_dokumentu_sprzedazy
    ,POZ.WARTOSC
    ,POZ.OPIS
	,DOKSP.DATA_WYSTAWIENIA as data_wystawienia_dok_sprzedazy
	,COALESCE(doksp.filia_id, (select filia_id from s_filia sf where sf.kasa_id = kr.kasa_id order by sf.centrala desc limit 1)) as filia_id
FROM
    KASA_DOKUMENT DOK 
    JOIN KASA_RAPORT KR ON DOK.RAP_ID = KR.RAP_ID    
    JOIN KASA_POZYCJA POZ ON DOK.DOK_ID = POZ.DOK_ID
    left outer join KONTRAHENT KONTR on DOK.KONTR_ID = KONTR.KONTR_ID
    left outer join DOKUMENT_SP DOKSP on POZ.DOKSP_ID = DOKSP.DOKSP_ID
WHERE                                    
	DOK.STATUS_DOK='W'
	AND POZ.STATUS_POZ='W'
    AND DOK.RAP_ID = :cashRegistryReportId
ORDER BY POZ.POZ_ID";

            var args = new
            {
                cashRegistryReportId
            };

            // An unknown report id, or a report with no items of status 'W', gives an empty array.
            return _dbConnection.Query<XpertisDokumentKasowyDto>(sql, args).ToArray();
        }
    }
}
