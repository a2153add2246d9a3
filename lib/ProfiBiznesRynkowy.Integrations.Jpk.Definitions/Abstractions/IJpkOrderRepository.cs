/*
 * Declares the JPK purchase lookups: a caller lists order headers for a date range and currency,
 * then asks for each header's party data.
 */
using System;
using System.Collections.Generic;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions
{
    /// <summary>Purchase receipts of a period with their suppliers for JPK.</summary>
    public interface IJpkOrderRepository
    {
        IEnumerable<ZamowienieDto> QueryOrderHeaders(DateTime dateFrom, DateTime dateTo, int currencyId);
        /// <summary>
        /// Takes one order returned by QueryOrderHeaders.
        /// </summary>
        DanePodmiotuDto QueryContractorHistoricalData(ZamowienieDto order);
    }
}
