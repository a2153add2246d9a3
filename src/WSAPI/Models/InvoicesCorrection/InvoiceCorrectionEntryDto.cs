/*
 * Carries one correction line from the data source. InvoiceCorrectionEntry copies all seven fields
 * unchanged, including the Before price and quantity.
 */
namespace SelroTro.MotoDB.WSAPI.Models.InvoicesCorrection
{
    public class InvoiceCorrectionEntryDto
    {
        public string ArticleNumber { get; set; }

        public string ArticleName { get; set; }

        public string Unit { get; set; }

        public decimal NetPrice { get; set; }

        public decimal NetPriceBefore { get; set; }

        public decimal Quantity { get; set; }

        public decimal QuantityBefore { get; set; }
    }
}
