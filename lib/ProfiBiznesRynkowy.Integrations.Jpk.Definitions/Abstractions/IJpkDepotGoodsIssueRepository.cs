/*
 * Contract for reading one warehouse's goods issue headers and their lines for a JPK_MAG export;
 * both methods take the same date range and depot query.
 */
using System;
using System.Collections.Generic;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions
{
    /// <summary>Goods issue documents of one warehouse for JPK_MAG.</summary>
    public interface IJpkDepotGoodsIssueRepository
    {
        IEnumerable<DepotDocumentDto> QueryDocuments(ExportJpkMagQuery query);
        IEnumerable<DepotDocumentEntryDto> QueryDocumentEntries(ExportJpkMagQuery query);
    }
}
