/*
 * One article row of the price-shaping screens: its number, purchase and current price, default
 * margin, the proposed NewPrice, and its place in the discount tree.
 */
namespace SelroTro.Ogolne.Dto.KsztaltowanieCeny
{
    public class ArticleDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Prefix { get; set; }
        public string Index { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal Price { get; set; }
        public decimal DefaultMargin { get; set; }
        public decimal NewPrice { get; set; }
        public decimal PriceModifier { get; set; }
        public string DiscountPathToShow { get; set; }
        /// <summary>
        /// These four tree levels are nullable here, unlike DiscountTreePositionDTO, where 0 marks
        /// a level that is not set.
        /// </summary>
        public int? DiscountGroup { get; set; }
        public int? SubGroup { get; set; }
        public int? Rotation { get; set; }
        public int? PriceIntervals { get; set; }
    }
}
