namespace SelroTro.MotoCls.Models.KsztaltowanieCeny
{
    /// <summary>Assignment of an article to a price-shaping tree position (grupa_artykul.data).</summary>
    public class GrupaArtykulDTO
    {
        public int ID { get; set; }
        public int DiscountGroup { get; set; }
        public int SubGroup { get; set; }
        public int Rotation { get; set; }
        public int PriceIntervals { get; set; }
        public int ArticleID { get; set; }
    }
}
