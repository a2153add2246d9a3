/*
 * Both correcting methods take the correction document, the corrected document and the corrected
 * line, and return an EntryCorrectionDto; by default they also recompute the exchange rate and
 * re-sum the document.
 */
using SelroTro.Ogolne.Dto.Sprzedaz;

namespace SelroTro.Ogolne.Abstractions.Sprzedaz
{
    /// <summary>Quantity and price corrections of sales-document lines.</summary>
    public interface ICorrectionService
    {
        EntryCorrectionDto CorrectEntryQuantity(int correctionDocumentId, int correctedDocumentId, int correctedEntryId, decimal quantity, bool recalculateExchangeRate = true, bool sumDocument = true);
        EntryCorrectionDto CorrectEntryPrice(int correctionInvoiceId, int correctedInvoiceId, int correctedEntryId, decimal unitPrice, bool recalculateExchangeRate = true, bool sumDocument = true);
        /// <summary>
        /// Gives a line's price and quantity as they stand after the corrections made on the given
        /// invoice.
        /// </summary>
        EntryPriceAndQuantityDto QueryPriceAndQuantityAfterCorrections(int entryId, int correctedInvoiceId);
    }
}
