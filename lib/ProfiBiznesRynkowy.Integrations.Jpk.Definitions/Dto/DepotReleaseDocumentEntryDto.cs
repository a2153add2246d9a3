/*
 * One line of a JPK_MAG release document, flattened with its header (number, date, contractor) and
 * the sale document it is tied to.
 */
using System;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    /// <summary>A line of a JPK_MAG release document with its sale.</summary>
    public class DepotReleaseDocumentEntryDto
    {
        public string DocumentNumber { get; set; }
        public DateTime IssueDate { get; set; }
        public string Contractor { get; set; }
        public string SaleDocumentNumber { get; set; }
        public DateTime? SaleDocumentDate { get; set; }
        public string SaleDocumentType { get; set; }
        public string EntryTitle { get; set; }
        public string Unit { get; set; }
        public decimal Quantity { get; set; }
        public decimal NetUnitPrice { get; set; }
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// Kind of the warehouse document itself, kept apart from SaleDocumentType of the linked
        /// sale.
        /// </summary>
        public string DepotDocumentType { get; set; }
    }
}
