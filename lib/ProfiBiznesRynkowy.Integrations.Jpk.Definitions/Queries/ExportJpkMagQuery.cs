using System;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries
{
    /// <summary>Range and warehouse of one JPK_MAG export.</summary>
    public class ExportJpkMagQuery
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public int DepotId { get; set; }
    }
}
