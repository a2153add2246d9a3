/*
 * Contract for reading JPK_VAT sales data. It first reads the currencies used in a period, then
 * the invoice headers and lines of one currency, and the buyer's data for one invoice.
 */
using System;
using System.Collections.Generic;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions
{
    /// <summary>Sales invoices and corrections of a period, per currency, for JPK_VAT.</summary>
    public interface IJpkInvoiceRepository
    {
        /// <summary>
        /// These ids are the values to pass as currencyId to the header and line queries below.
        /// </summary>
        int[] QueryActiveCurrencyIds(DateTime dateFrom, DateTime dateTo);
        IEnumerable<FakturaDto> QueryInvoiceHeaders(DateTime dateFrom, DateTime dateTo, int currencyId);
        IEnumerable<FakturaWierszDto> QueryInvoiceEntries(DateTime dateFrom, DateTime dateTo, int currencyId);
        DanePodmiotuDto QueryContractorHistoricalData(FakturaDto invoice);
    }
}
