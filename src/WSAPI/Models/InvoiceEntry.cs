/*
 * Turns an invoice entry DTO into a read model. It copies the text fields and quantity, and builds
 * a unit price from the net price, VAT percent and the invoice's Skonto.
 * EntryWorthFromNetPriceCalculator computes the worth from that price.
 */
using SelroTro.Ogolne.Pozycje;

namespace SelroTro.MotoDB.WSAPI.Models
{
    /// <summary>
    /// Pozycja dokumentu faktury AV do odczytu
    /// </summary>
    public class InvoiceEntry
    {
        private InvoiceEntryDto entry;

        /// <summary>
        /// skonto comes from the parent Invioce, so every entry of one invoice shares it.
        /// </summary>
        public InvoiceEntry(InvoiceEntryDto entry, decimal skonto)
        {
            this.ArticleNumber = entry.ArticleNumber;
            this.ArticleName = entry.ArticleName;
            this.Unit = entry.Unit;
            this.UnitPrice = new EntryUnitPrice(entry.NetPrice, entry.PercentVat, skonto);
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
