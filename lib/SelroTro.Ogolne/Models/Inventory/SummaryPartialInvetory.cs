namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>FIFO purchase price of an article in a location counted by a partial stocktake.</summary>
    public class SummaryPartialInvetory
    {
        public int ArticleID { get; set; }
        public decimal PriceFifo { get; set; }
        public int Location { get; set; }
    }
}
