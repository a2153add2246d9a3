/*
 * Turns a goods issue entry DTO into a read model. It copies the text fields and quantity, and
 * wraps the net price and VAT percent in an EntryUnitPrice. EntryWorthFromNetPriceCalculator then
 * computes the worth from that price.
 */
using SelroTro.Ogolne.Pozycje;

namespace SelroTro.MotoDB.WSAPI.Models
{
    /// <summary>
    /// Pozycja dokumentu WZ do odczytu
    /// </summary>
    public class GoodsIssueEntry
    {
        private GoodsIssueEntryDto entry;

        public GoodsIssueEntry(GoodsIssueEntryDto entry)
        {
            this.ArticleNumber = entry.ArticleNumber;
            this.ArticleName = entry.ArticleName;
            this.Unit = entry.Unit;
            // The third argument is 0 here, while invoice entries pass the invoice's Skonto.
            this.UnitPrice = new EntryUnitPrice(entry.NetPrice, entry.PercentVat, 0);
            this.Worth = new EntryWorth(UnitPrice, entry.Quantity, new EntryWorthFromNetPriceCalculator());
            this.Quantity = entry.Quantity;
        }

        public string ArticleNumber { get; }

        public string ArticleName { get; }

        public string Unit { get; set; }

        public EntryWorth Worth { get; }

        public EntryUnitPrice UnitPrice { get; }

        public decimal Quantity { get; set; }
    }
}
