/*
 * Reads the day's accounting documents from a PostgreSQL database with Dapper and returns them as
 * DTO arrays, one pair of queries per document kind. Header queries take a day and return document
 * rows. Entry queries take the id column of one header row, or the same day for receipts, and
 * return totals grouped per VAT rate. All queries share the one injected connection, and each runs
 * a fixed SQL text with named colon parameters bound from an anonymous object.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Exports.Accounting.Xpertis.Repositories
{
    /// <summary>
    /// One class backs all six repository interfaces. Each method runs a single query and copies
    /// the rows into an array, so an empty result gives an empty array rather than null.
    /// </summary>
    public class XpertisDtoRepository : IXpertisDtoRepository, IXpertisInvoiceDtoRepository, IXpertisReceiptsDtoRepository, IXpertisCollectiveInvoiceCorrectionsDtoRepository, IXpertisPurchasesDtoRepository, IXpertisCashRegistryDtoRepository
    {
        /// <summary>
        /// The connection comes from the caller. Nothing in this class opens, closes or disposes
        /// it, so its lifetime belongs to whoever constructs the repository.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        public XpertisDtoRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        #region Invoices
        /// <summary>
        /// Returns sales documents of rodzaj 'F' with status 'W' issued on the day. The parameter
        /// is compared with date(data_wystawienia), so a value carrying a time of day can keep rows
        /// from matching. Documents whose znacznik has the bit value 2 set are skipped. So are
        /// documents that a rodzaj 'J' document issued on the same day points to through
        /// id_powiazanego; a 'J' issued on another day does not exclude them. Contractor fields are
        /// null when there is no kontrahent row. The inner joins drop documents without a matching
        /// payment method or currency.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryInvoices(DateTime dateTime)
        {
            const string sql =
@"SELECT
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
from dokument_sp d 
    JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
    JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
    left outer join kontrahent k on d.kontr_id=k.kontr_id
where date(d.data_wystawienia)= :dateTime
	and d.rodzaj='F'
	and d.status='W'
	and (d.znacznik & 2) <> 2
	and not exists (select 1 from dokument_sp where rodzaj='J' and date(data_wystawienia)=:dateTime and d.doksp_id=id_powiazanego)
order by d.rodzaj, d.podtyp, d.doksp_id";

            // The anonymous property name must match the :dateTime placeholder, and both
            // occurrences in the SQL bind this one value.
            var result = _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }

        /// <summary>
        /// Expects the id returned by QueryInvoices. The inner query groups only the invoice's
        /// positions with status 'O' by VAT rate. The other grouped columns are fixed per document,
        /// so there is one row per rate, and an invoice with no such positions gives an empty
        /// array. Each position is priced by applying skonto as a percent, rounding to 2 places,
        /// multiplying by quantity and rounding again. For example, cena 10.005 with skonto 10
        /// gives 9.0045, which rounds to 9.00; times ilosc 3 gives 27.00. Gross rounds the
        /// discounted price times (1 + rate/100) before multiplying: 9.00 × 1.23 = 11.07, times 3
        /// gives 33.21.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedInvoiceEntries(int invoiceId)
        {
            const string sql =
@"select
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

            // The property name invoiceId binds the :invoiceId placeholder, so renaming one
            // without the other breaks the query.
            var result = _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { invoiceId });
            return result.ToArray();
        }
        #endregion

        #region Receipts
        /// <summary>
        /// Returns no document ids, so these rows cannot drive an id-based entry query. Their
        /// entries come from QueryAggregatedReceiptEntries with the same day. Unlike QueryInvoices,
        /// this query has no znacznik filter.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceipts(DateTime dateTime)
        {
            // Header totals are grouped by branch, day, polcard and currency, so amounts in
            // different currencies are kept in separate rows.
            const string sql =
@"SELECT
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
	and d.rodzaj='G'
	and d.status='W'
	and not exists (select 1 from dokument_sp where rodzaj='J' and date(data_wystawienia)=:dateTime and d.doksp_id=id_powiazanego)
group by 
 d.filia_id
, DATE(d.data_wystawienia)
, d_sp.polcard
, d_wal.symbol";

            var result = _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }

        /// <summary>
        /// Uses the same document filter as QueryReceipts, including the same-day 'J' exclusion,
        /// plus position status 'O'. The grouping also covers kurs, VAT rate and
        /// nr_sposobu_platnosci. Documents with different exchange rates, or two payment methods
        /// that share one polcard value, therefore give separate rows that the output cannot tell
        /// apart. A caller matching on branch, day, card flag and currency may find several entry
        /// rows for one header row. Line values use the same discount and double-rounding as
        /// invoice entries.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptEntries(DateTime dateTime)
        {
            const string sql =
@"select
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

            var result = _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }
        #endregion

        #region PurchaseInvoices
        /// <summary>
        /// Reads warehouse documents of rodzaj 'P' with status 'W'. Their payment flags and dates
        /// come from the dokument_sp rows their positions link to, gathered in the CTE. If
        /// positions of one warehouse document point to sales documents with different payment
        /// methods or dates, the CTE holds several rows for it and the header comes back more than
        /// once. A warehouse document with no position linked to a dokument_sp row is dropped by
        /// the inner join. The returned id is dokmag_id.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryPurchaseInvoices(DateTime dateTime)
        {
            const string sql =
@"with temp_sposob_platnosci as (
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
	and date(dmag.data_wystawienia)= :dateTime 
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
from dokument_mag d 
	join temp_sposob_platnosci tsp on d.dokmag_id = tsp.dokmag_id
    JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
    left outer join kontrahent k on d.kontr_id=k.kontr_id
where date(d.data_wystawienia)= :dateTime
	and d.rodzaj='P'
	and d.status='W'
order by d.dokmag_id";

            var result = _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }

        /// <summary>
        /// Expects a dokmag_id from QueryPurchaseInvoices. Positions are not filtered by status,
        /// and no discount is applied. Each line is cena × ilosc rounded to 2 places, so cena 4.333
        /// with ilosc 3 gives 12.999, which rounds to 13.00. Only the net value is computed, so the
        /// gross property of these rows is left unset.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedPurchaseInvoiceEntries(int purchaseInvoiceId)
        {
            const string sql =
@"select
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

            var result = _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { purchaseInvoiceId });
            return result.ToArray();
        }
        #endregion

        #region ReturnToSupplierInvoices
        /// <summary>
        /// Uses the same selection as QueryInvoices but for rodzaj 'Z', with no znacznik filter,
        /// and also returns the supplier's invoice number.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReturnToSupplierInvoices(DateTime dateTime)
        {
            const string sql =
@"select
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
from dokument_sp d 
	join s_sposob_platnosci d_sp on d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
    JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
    left outer join kontrahent k on d.kontr_id=k.kontr_id
where date(d.data_wystawienia)= :dateTime
	and d.rodzaj='Z'
	and d.status='W'
    and not exists (select 1 from dokument_sp where rodzaj='J' and date(data_wystawienia)=:dateTime and d.doksp_id=id_powiazanego)
order by d.doksp_id";

            var result = _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }

        /// <summary>
        /// Expects a doksp_id from QueryReturnToSupplierInvoices. It sums only positions with
        /// status 'O', using cena × ilosc rounded to 2 places with no skonto, one row per VAT rate,
        /// net only.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReturnToSupplierInvoiceEntries(int returnInvoiceId)
        {
            const string sql =
@"select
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

            var result = _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { returnInvoiceId });
            return result.ToArray();
        }
        #endregion

        #region CorrectionInvoices
        /// <summary>
        /// Returns documents of rodzaj 'K'. The inner join to dkor through id_powiazanego means a
        /// correction with no linked document is not returned. That linked document supplies
        /// numer_dokumentu_korygowanego. Unlike the other sales-document header queries, this one
        /// has no 'J' exclusion.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCorrectionInvoices(DateTime dateTime)
        {
            const string sql =
@"SELECT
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
from dokument_sp d 
    JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
    JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
    JOIN dokument_sp dkor ON d.id_powiazanego=dkor.doksp_id
    left outer join kontrahent k on d.kontr_id=k.kontr_id
where date(d.data_wystawienia)= :dateTime
	and d.rodzaj='K'
	and d.status='W'
order by d.rodzaj, d.doksp_id";

            var result = _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }

        /// <summary>
        /// Uses positions with status 'K'. Each one contributes its after value minus its before
        /// value (cena/ilosc against cena_przed/ilosc_przed), each priced with the invoice discount
        /// and rounding rules. For example, skonto 0, cena 10 and ilosc 3 against cena_przed 10 and
        /// ilosc_przed 5 give 30.00 − 50.00 = −20.00, so reductions come out negative.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCorrectionInvoiceEntries(int correctionInvoiceId)
        {
            const string sql =
@"select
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

            var result = _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { correctionInvoiceId });
            return result.ToArray();
        }
        #endregion

        #region ReceiptCorrections
        /// <summary>
        /// Groups the same way as QueryReceipts but for rodzaj 'T', and with no 'J' exclusion.
        /// Entries come from QueryAggregatedReceiptCorrectionEntries with the same day.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryReceiptCorrections(DateTime dateTime)
        {
            const string sql =
@"SELECT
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
, d_wal.symbol";
            var result = _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }

        /// <summary>
        /// Filters on rodzaj 'T' and position status 'K' and groups like
        /// QueryAggregatedReceiptEntries. Net and gross are per-position after-minus-before
        /// differences, as in QueryAggregatedCorrectionInvoiceEntries.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedReceiptCorrectionEntries(DateTime dateTime)
        {
            const string sql =
@"select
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

            var result = _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }
        #endregion

        #region CollectiveCorrectionInvoices
        /// <summary>
        /// Selects from member dokument_sp rows joined to their korekta_zbiorcza, so a collective
        /// correction covering several documents is returned once per member document with status
        /// 'W'. Those rows repeat the kz values but can differ in payment flags, contractor and
        /// corrected-document number. The day is matched against the collective correction's issue
        /// date, not the members' dates. The exchange rate is fixed at 0, and the amounts are also
        /// given separately from the netto_pln and vat_pln columns.
        /// </summary>
        public XpertisDokumentNaglowekDto[] QueryCollectiveCorrectionInvoices(DateTime dateTime)
        {
            const string sql =
@"SELECT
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
from dokument_sp d 
    JOIN korekta_zbiorcza kz ON d.zbiorcza_id = kz.zbiorcza_id
    JOIN s_sposob_platnosci d_sp ON d.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
    JOIN s_waluta d_wal ON d.nr_waluty = d_wal.nr_waluty
    JOIN dokument_sp dkor ON d.id_powiazanego=dkor.doksp_id
    left outer join kontrahent k on d.kontr_id=k.kontr_id
where date(kz.data_wystawienia)= :dateTime
    AND d.zbiorcza_id = kz.zbiorcza_id
	and d.status='W'
order by kz.zbiorcza_id";

            var result = _dbConnection.Query<XpertisDokumentNaglowekDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }

        /// <summary>
        /// Expects a zbiorcza_id. The positions with status 'K' of all member documents are summed
        /// as net after-minus-before differences, grouped by corrected document (id_powiazanego)
        /// and VAT rate. id_powiazanego is not in the outer select, so rows for different corrected
        /// documents at the same rate differ only in their values. numer_faktury carries the
        /// collective correction's number.
        /// </summary>
        public XpertisDokumentPozycjaDto[] QueryAggregatedCollectiveCorrectionInvoiceEntries(int collectiveCorrectionInvoiceId)
        {
            const string sql =
@"select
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

            var result = _dbConnection.Query<XpertisDokumentPozycjaDto>(sql, new { collectiveCorrectionInvoiceId });
            return result.ToArray();
        }
        #endregion

        #region CashRegistryReports
        /// <summary>
        /// Returns cash reports closed on the day. Joining s_filia on kasa_id gives one row per
        /// branch attached to the register, so a shared register yields several rows for one
        /// report. The GROUP BY only collapses identical rows. Reports whose register has no branch
        /// are left out.
        /// </summary>
        public XpertisRaportKasowyDto[] QueryCashRegistryReports(DateTime dateTime)
        {
            const string sql =
@"SELECT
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
,sf.filia_id";

            var result = _dbConnection.Query<XpertisRaportKasowyDto>(sql, new { dateTime = dateTime });
            return result.ToArray();
        }

        /// <summary>
        /// Returns positions with status 'W' that belong to documents with status 'W' in one
        /// report, ordered by position id. When no contractor is linked, kontrahent_fiks falls back
        /// to the literal '00000'. When a position has no sales document, filia_id falls back to a
        /// branch of the report's register. That branch is picked by centrala descending, and under
        /// PostgreSQL's default ordering a null centrala sorts first. Sales-document number and
        /// date stay null when no document is linked.
        /// </summary>
        public XpertisDokumentKasowyDto[] QueryCashRegistryReportItems(int cashRegistryReportId)
        {
            const string sql =
@"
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

            // The property name cashRegistryReportId binds the :cashRegistryReportId placeholder,
            // and callers pass the id column from QueryCashRegistryReports.
            var result = _dbConnection.Query<XpertisDokumentKasowyDto>(sql, new { cashRegistryReportId });
            return result.ToArray();
        }
        #endregion
    }
}
