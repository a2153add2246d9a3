/*
 * Loads invoices and invoice corrections, their entry rows and the buyer's data as it stood on the
 * issue date. All of them are documents with status 'W', without the cancelled flag, and issued
 * within a whole-day date range. The currency query uses the same filters without a currency,
 * while the header and entry queries each add one nr_waluty. Headers and entries come back as
 * separate result sets. Each entry carries faktura_id and dokument_sprzedazowy_id so it can be
 * tied back to its header by document id.
 */
using Dapper;
using SelroTro.MotoDB.Extensions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Exports.Accounting.Jpk
{
    public class JpkInvoiceRepository: IJpkInvoiceRepository
    {
        private readonly IDbConnection _dbConnection;

        /// <summary>
        /// The faktury CTE picks the valid documents. When the RECEIPT_INVOICE flag is set in
        /// znacznik, entries are read from the document whose numer equals nr_dok_powiazanego, so
        /// dokument_sprzedazowy_id points there while faktura_id keeps the invoice. If no such
        /// document joins, that invoice yields no entries. pozycja_korygujaca finds each entry's
        /// latest earlier version. Example: original 10, with corrections 20 and 30 both having
        /// koryg_id 10. For 30 the candidates are 10 and 20, so koryg_id is 20. For 20 it is 10,
        /// and an entry with a null koryg_id gets null.
        /// </summary>
        private readonly string _invoiceRowsQuery = @"
            with faktury as(
                select
                dok.doksp_id as faktura_id
                ,case when "+SalesDocType.RECEIPT_INVOICE.IsSetIn("dok.znacznik")+@" THEN dok_pg.doksp_id else dok.doksp_id end as dokument_sprzedazowy_id
                ,dok.rodzaj
                ,dok.numer
                ,dok.skonto
                ,dok.sposob_przelicz
                ,dok_pg.doksp_id as pg_doksp_id
                from
                dokument_sp dok
                left outer join dokument_sp dok_pg on dok.nr_dok_powiazanego = dok_pg.numer and  (dok.znacznik & 2) = 2
                where
                dok.status = 'W' --Wazny
                and "+SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("dok.znacznik")+@"
                and DATE(dok.data_wystawienia) >= DATE(:P_DATE_FROM)
                and DATE(dok.data_wystawienia) <= DATE(:P_DATE_TO)
                and dok.nr_waluty = :P_NR_WALUTY
                and dok.rodzaj in ('F', 'K')
            ),
            pozycja_korygujaca as( --Znajdz wszystkie poprzenie korekty pozycji i wskaz ostatnia korekte
                select
                p.poz_id
                ,max( p_koryg.poz_id ) as koryg_id
                from
                pozycja p
                inner join faktury dok on p.doksp_id = dok.dokument_sprzedazowy_id
                left outer join pozycja p_koryg on p.koryg_id = p_koryg.poz_id or(p_koryg.koryg_id = p.koryg_id and p_koryg.poz_id < p.poz_id) 
                where
                ((dok.rodzaj = 'K' and p.status = 'K') or (dok.rodzaj = 'F' )) -- Faktura i Korekta faktury
                group by
                p.poz_id
            ) select
                    p.poz_id
                ,dok.numer as numer_faktury
                ,dok.sposob_przelicz as sposob_przeliczania
                ,dok.faktura_id
                ,dok.dokument_sprzedazowy_id
                ,COALESCE(p.zmieniona_nazwa, art.nazwa) as nazwa_towaru
                ,p.cena as cena_netto
                ,s_vat.oznaczenie as stawka_podatku
                ,s_vat.procent_vat 
                ,p.ilosc
                ,s_jm.oznaczenie as miara
                ,dok.skonto 
                ,p_koryg.poz_id as pozycja_korygowana_id
                ,p_koryg.cena as wiersz_korygowany_cena_netto
                ,p_koryg.ilosc as wiersz_korygowany_ilosc
                ,dok_koryg.skonto as wiersz_korygowany_skonto
                ,art.kod_gtu as kod_gtu
                ,art.prefiks_indeks
            from
                pozycja p
                inner join faktury dok on p.doksp_id = dok.dokument_sprzedazowy_id
                inner join artykul art on p.art_id = art.art_id
                inner join s_jednostka_miary s_jm on art.nr_jednostki_miary = s_jm.nr_jednostki_miary
                inner join s_stawka_vat s_vat on p.nr_stawki_vat = s_vat.nr_stawki_vat
                left outer join pozycja_korygujaca pk on p.poz_id = pk.poz_id 
                left outer join pozycja p_koryg on p_koryg.poz_id = pk.koryg_id 
                left outer join dokument_sp dok_koryg on p_koryg.doksp_id = dok_koryg.doksp_id
            where
                ((dok.rodzaj = 'K' and p.status = 'K') or (dok.rodzaj = 'F' )) -- Faktura i Korekta faktury
                and p.status <> 'S' -- pozycje skasowane
            ORDER BY p.poz_id";

        /// <summary>
        /// Columns up to dok.kontr_id fill FakturaDto and the rest fill the buyer, split in
        /// QueryInvoiceHeaders. Buyer fields take the f_ column when it is set, else the plain one.
        /// NrFaKorygowanej and its date are filled only for corrections, through id_powiazanego,
        /// and stay null for invoices. The inner joins drop documents with no payment-method or
        /// contractor row. A document with several gtu_dokument rows comes back once per row.
        /// </summary>
        private readonly string _invoicesQuery = @"
            select 
             dok.doksp_id as Id
            ,dok.numer As  NumerFaktury
            ,dok.data_wystawienia AS DataWystawienia
            ,dok.data_transakcji AS DataTransakcji
            ,dok_powiazany.numer AS NrFaKorygowanej
            ,dok_powiazany.data_wystawienia AS DataWystawieniaFaKorygowanej
            ,dok.skonto as Skonto
            ,dok.pochodzenie_korekty as PrzyczynaKorekty
            ,dok.tytul_korekty as TytulKorekty
            ,dok.sposob_przelicz as SposobPodsumowania
            ,dok.numerksef as NumerKsef
            ,gtu_dok.kod as KodSprzedazy
            ,dok.kontr_id
            ,COALESCE(k.f_nazwa, k.nazwa) as Nazwa
            ,k.nip as NIP
            ,COALESCE(k.f_ulica_nr, k.ulica_nr) as Ulica
            ,COALESCE(k.f_kod, k.kod)  as KodPocztowy
            ,COALESCE(k.f_miejscowosc, k.miejscowosc)   as Miejscowosc
            ,COALESCE(k.f_panstwo, k.panstwo) as Panstwo    
            ,k.rodzaj_kraj as KontrahentRodzaj
            ,k.kontr_id as KontrahentId
          from dokument_sp dok 
           join s_sposob_platnosci d_sp on dok.nr_sposobu_platnosci = d_sp.nr_sposobu_platnosci
           join kontrahent k on dok.kontr_id = k.kontr_id
           left outer join gtu_dokument gtu_dok on gtu_dok.dok_id = dok.doksp_id
           left outer join dokument_sp dok_powiazany on dok.id_powiazanego = dok_powiazany.doksp_id and dok.rodzaj = 'K'
        where dok.rodzaj in ('K', 'F') -- Faktura i Korekta faktury
         AND dok.status = 'W' --Wazny
         AND " + SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("dok.znacznik") + @"
         and DATE(dok.data_wystawienia) >= DATE(:P_DATE_FROM)
         and DATE(dok.data_wystawienia) <= DATE(:P_DATE_TO)
         and dok.nr_waluty = :P_NR_WALUTY
        ORDER BY dok.data_wystawienia";

        /// <summary>
        /// GROUP BY returns each nr_waluty once. For example, ten documents in two currencies give
        /// two ids.
        /// </summary>
        private readonly string _invoiceCurrenciessQuery = @"
                select 
                 dok.nr_waluty
              from dokument_sp dok    
            where dok.rodzaj in ('K', 'F') -- Faktura i Korekta faktury
             AND dok.status = 'W' --Wazny
             AND " + SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("dok.znacznik") + @"
             and DATE(dok.data_wystawienia) >= DATE(:P_DATE_FROM)
             and DATE(dok.data_wystawienia) <= DATE(:P_DATE_TO)
            GROUP BY dok.nr_waluty";

        /// <summary>
        /// Picks the history record with the smallest data_do after the issue date, the first one
        /// still in force then. Example: with data_do values D1 before the issue and D2 &lt; D3
        /// after it, D2 is used. A contractor with no such record gives no row.
        /// </summary>
        private readonly string _contractorHistoricalDataQuery = @"select 
             kh.f_nazwa as Nazwa
            ,kh.nip  as NIP
            ,kh.f_ulica_nr  as Ulica
            ,kh.f_kod  as KodPocztowy
            ,kh.f_miejscowosc  as Miejscowosc
            ,kh.f_panstwo  as Panstwo
            ,k.rodzaj_kraj as KontrahentRodzaj
            from 
            kontrahent_hist kh JOIN kontrahent k on kh.kontr_id = k.kontr_id
            where 
            kh.data_do > :data_wystawienia 
            and kh.kontr_id = :kontr_id 
            order by kh.data_do asc";

        public JpkInvoiceRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public int[] QueryActiveCurrencyIds(DateTime dateFrom, DateTime dateTo)
        { 
           // ToArray runs the query and materializes the ids, so the result no longer depends on
           // the connection.
           var currencyIds =  _dbConnection.Query<int>(_invoiceCurrenciessQuery, new { P_DATE_FROM = dateFrom, P_DATE_TO = dateTo });

           return currencyIds.ToArray();
        }

        public IEnumerable<FakturaWierszDto> QueryInvoiceEntries(DateTime dateFrom, DateTime dateTo, int currencyId)
        {
             // Each row pairs an entry with its previous version's price and quantity and that
             // version's document skonto; all three are null when no earlier version exists.
             // Correction documents contribute only entries with status 'K'. The inner joins drop
             // entries that lack an article, unit or VAT rate row. Rows are ordered by poz_id.
             var entries = _dbConnection.Query<FakturaWierszDto>
                (
                    _invoiceRowsQuery
                    , new { P_DATE_FROM = dateFrom, P_DATE_TO = dateTo, P_NR_WALUTY = currencyId }
                );
            return entries;
        }

        public DanePodmiotuDto QueryContractorHistoricalData(FakturaDto invoice)
        {
            // Returns null when no history record follows the issue date. invoice.Nabywca must be
            // non-null, since its KontrahentId is the lookup key.
            var banks = _dbConnection.QueryFirstOrDefault<DanePodmiotuDto>
                (
                    _contractorHistoricalDataQuery
                    , new { data_wystawienia = invoice.DataWystawienia, kontr_id = invoice.Nabywca.KontrahentId }
                );
            return banks;

        }

        public IEnumerable<FakturaDto> QueryInvoiceHeaders(DateTime dateFrom, DateTime dateTo, int currencyId)
        {
            // Dapper maps the columns before the first one named kontr_id to FakturaDto and the
            // remaining ones to DanePodmiotuDto. The lambda then stores the buyer in Nabywca and
            // returns the invoice, so each row yields one FakturaDto.
            var result = _dbConnection.Query<FakturaDto, DanePodmiotuDto, FakturaDto>(_invoicesQuery
            , (FakturaDto faktura, DanePodmiotuDto nabywca) => {
                faktura.Nabywca = nabywca;
                return faktura;
            },
            new { P_DATE_FROM = dateFrom, P_DATE_TO = dateTo, P_NR_WALUTY = currencyId},
            splitOn: "kontr_id"
            );
            return result;
        }
    }
    
}
