/*
 * Holds the texts a shelf label prints for one article. Every value is fixed at construction
 * except the price text, which SetPrice can replace afterwards.
 */
namespace SelroTro.MotoCls.Printer.Models
{
    /// <summary>What a shelf label shows of an article.</summary>
    public class PrintArticleDAO
    {
        public PrintArticleDAO(string prefix, string index, string name, string priceText, string currency, string unit)
        {
            Prefix = prefix;
            Index = index;
            Name = name;
            PriceText = priceText;
            Currency = currency;
            Unit = unit;
        }

        public string Prefix { get; }
        public string Index { get; }
        public string Name { get; }
        public string PriceText { get; private set; }
        public string Currency { get; }
        public string Unit { get; }

        /// <summary>
        /// Replaces only the price text; the other label fields keep the values the constructor
        /// gave them.
        /// </summary>
        public void SetPrice(string priceText)
        {
            PriceText = priceText;
        }
    }
}
