/*
 * Reads valid depot documents of kind 'P' issued within a date range in one currency, as order
 * headers with their contractor data. It can also look up that contractor's data as it stood on
 * the issue date. Header and contractor come from one query that Dapper splits into two objects.
 * The historical lookup is a separate call per order and needs Nabywca already filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions;
using System.Linq;
using System.Collections;

namespace SelroTro.MotoDB.Exports.Accounting.Jpk
{
    public class JpkOrderRepository: IJpkOrderRepository
    {
        private readonly IDbConnection _dbConnection;

        /// <summary>
        /// NumerFaktury is the supplier's invoice number stored on the depot document. DataFaktury
        /// and NumerKsef come from the sale document of one entry, chosen by a subquery with limit
        /// 1 and no ordering. With no entries or no linked sale document, both stay null. Buyer
        /// fields take the f_ columns when they are set.
        /// </summary>
        private readonly string _invoicesQuery = @"
         select 
         dok.dokmag_id as Id
         ,dok.nr_fakt_dostawcy As  NumerFaktury
         ,dok.data_wystawienia AS DataWystawienia
         ,sp.data_transakcji AS DataFaktury
         ,dok.skonto as Skonto
         ,dok.netto as Netto
        ,dok.vat as Vat
        ,sp.numerksef as NumerKsef
         ,dok.kontr_id
         ,COALESCE(k.f_nazwa, k.nazwa) as Nazwa
         ,k.nip as NIP
         ,COALESCE(k.f_ulica_nr, k.ulica_nr) as Ulica
         ,COALESCE(k.f_kod, k.kod)  as KodPocztowy
         ,COALESCE(k.f_miejscowosc, k.miejscowosc)   as Miejscowosc
         ,COALESCE(k.f_panstwo, k.panstwo) as Panstwo    
         ,k.rodzaj_kraj as KontrahentRodzaj
         ,k.kontr_id as KontrahentId     
         from dokument_mag dok 
         join kontrahent k on dok.kontr_id = k.kontr_id
         left join mbiz.dokument_sp sp on sp.doksp_id = (select p.doksp_id as doksp_id from mbiz.pozycja p where dok.dokmag_id = p.dokmag_id limit 1) 
         where dok.rodzaj in ('P') 
         AND dok.status = 'W' --Wazny
         and DATE(dok.data_wystawienia) >= DATE(:P_DATE_FROM)
         and DATE(dok.data_wystawienia) <= DATE(:P_DATE_TO)
         and dok.nr_waluty = :P_NR_WALUTY
         ORDER BY dok.data_wystawienia";

        /// <summary>
        /// Takes the history record with the smallest data_do after the issue date; a contractor
        /// with no such record gives no row.
        /// </summary>
        private readonly string _contractorHistoricalDataQuery = @"
        select 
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


        public JpkOrderRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public DanePodmiotuDto QueryContractorHistoricalData(ZamowienieDto order)
        {
            // Returns null when no history record qualifies. order.Nabywca must be non-null, since
            // its KontrahentId is the lookup key.
            var banks = _dbConnection.QueryFirstOrDefault<DanePodmiotuDto>
                (
                    _contractorHistoricalDataQuery
                    , new { data_wystawienia = order.DataWystawienia, kontr_id = order.Nabywca.KontrahentId}
                );
            return banks;
        }

        public IEnumerable<ZamowienieDto> QueryOrderHeaders(DateTime dateFrom, DateTime dateTo, int currencyId)
        {
            // Columns up to the first kontr_id fill ZamowienieDto and the rest fill
            // DanePodmiotuDto, which the lambda stores as Nabywca before returning the order.
            var result = _dbConnection.Query<ZamowienieDto, DanePodmiotuDto, ZamowienieDto>(_invoicesQuery
            , (ZamowienieDto zamowienie, DanePodmiotuDto nabywca) => {
                zamowienie.Nabywca = nabywca;
                return zamowienie;
                },
                    new { P_DATE_FROM = dateFrom, P_DATE_TO = dateTo, P_NR_WALUTY = currencyId },
                splitOn: "kontr_id"
            );
            return result;
        }
    }
}
