/*
 * Returned in arrays by IDocumentTurnoverRepository.GetArticleTurnoverInfos, with one element per
 * document line in the requested range.
 */
using System;

namespace SelroTro.Ogolne.Dto.Dokument
{
    /// <summary>One line of an article's turnover list.</summary>
    public class DocumentTurnoverInfoDto
    {
        public decimal EntryQuantity { get; set; }
        public decimal EntryUnitNetPrice { get; set; }
        public string DocumentNumber { get; set; }
        /// <summary>
        /// A one-letter char code here, unlike the string DocumentType of WarehouseDocumentDto.
        /// </summary>
        public char DocumentType { get; set; }
        public DateTime DocumentIssueDate { get; set; }
        public string DocumentSupplierInvoiceNumber { get; set; }
        public string ContractorAbbreviation { get; set; }
        public char EntryStatus { get; set; }
        public int EntryId { get; set; }
        public decimal EntryPurchasePrice { get; set; }
    }
}
