/*
 * One line of a JPK_MAG warehouse document; DocumentNumber and DocumentType correspond to Number
 * and DocumentType of a DepotDocumentDto header.
 */
using System;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    /// <summary>A line of a JPK_MAG warehouse document.</summary>
    public class DepotDocumentEntryDto
    {
        public string DocumentNumber { get; set; }
        public string DocumentType { get; set; }
        public string EntryTitle { get; set; }
        public string Unit { get; set; }
        public decimal Quantity { get; set; }
        public decimal NetUnitPrice { get; set; }
        public decimal? ExchangeRate { get; set; }
    }
}
