/*
 * Holds one article's prefix, index and name with a base price, a base sales price and three sales
 * prices labelled FIFO, average and last. IdOrg is nullable.
 */
namespace SelroTro.Ogolne.Dto.KsztaltowanieCeny
{
    public class PriceDTO
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, unlike Id, so a row can carry no value here.
        /// </summary>
        public int? IdOrg { get; set; }
        public string Prefix { get; set; }
        public string Index { get; set; }
        public string Name { get; set; }
        public decimal BasePrice { get; set; }
        public decimal BaseSalesPrice { get; set; }
        public decimal SalesPriceFIFO { get; set; }
        public decimal SalesPriceAverage { get; set; }
        public decimal SalesPriceLast { get; set; }
    }
}
