/*
 * Contract for reading release document lines for a JPK_MAG export; each line already carries its
 * header and sale data, so there is no header method.
 */
using System;
using System.Collections.Generic;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions
{
    /// <summary>Release document lines of one warehouse for JPK_MAG.</summary>
    public interface IJpkDepotReleaseRepository
    {
        IEnumerable<DepotReleaseDocumentEntryDto> QueryDocumentEntries(ExportJpkMagQuery query);
    }
}
