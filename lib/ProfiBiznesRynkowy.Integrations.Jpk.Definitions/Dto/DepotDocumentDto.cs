/*
 * Header of one warehouse document as read for a JPK_MAG export.
 */
using System;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    /// <summary>A warehouse document of JPK_MAG.</summary>
    public class DepotDocumentDto
    {
        public string Number { get; set; }
        public string DocumentType { get; set; }
        public DateTime IssueDate { get; set; }
        public string Contractor { get; set; }
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// Nullable, unlike IssueDate, so a document can have no invoice date.
        /// </summary>
        public DateTime? InvoiceDate { get; set; }
        public decimal NetWorth { get; set; }
        /// <summary>
        /// Nullable, so a row can carry no rate.
        /// </summary>
        public decimal? ExchangeRate { get; set; }
    }
}
