/*
 * Contract for reading one warehouse's goods receipt headers and their lines for a JPK_MAG export;
 * both methods take the same date range and depot query.
 */
using System;
using System.Collections.Generic;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions
{
    /// <summary>Goods receipt documents of one warehouse for JPK_MAG.</summary>
    public interface IJpkDepotGoodsReceiptRepository
    {
        IEnumerable<DepotDocumentDto> QueryDocuments(ExportJpkMagQuery query);
        IEnumerable<DepotDocumentEntryDto> QueryDocumentEntries(ExportJpkMagQuery query);
    }
}
