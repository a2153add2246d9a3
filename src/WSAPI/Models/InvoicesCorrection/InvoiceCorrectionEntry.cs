/*
 * Holds one correction line as a plain copy of its DTO. The current net price and quantity sit
 * beside their Before values, so callers can compare them. Nothing is computed here, unlike
 * invoice entries, which build a unit price and worth.
 */
namespace SelroTro.MotoDB.WSAPI.Models.InvoicesCorrection
{
    public class InvoiceCorrectionEntry
    {
        public string ArticleNumber { get; set; }

        public string ArticleName { get; set; }

        public string Unit { get; set; }

        public decimal NetPrice { get; set; }

        public decimal NetPriceBefore { get; set; }

        public decimal Quantity { get; set; }

        public decimal QuantityBefore { get; set; }

        public InvoiceCorrectionEntry(InvoiceCorrectionEntryDto entry)
        {
            this.ArticleNumber = entry.ArticleNumber;
            this.ArticleName = entry.ArticleName;
            this.Unit = entry.Unit;
            this.NetPrice = entry.NetPrice;
            this.NetPriceBefore = entry.NetPriceBefore;
            this.Quantity = entry.Quantity;
            this.QuantityBefore = entry.QuantityBefore;
        }
    }
}
