/*
 * Plain settable parameters for a depot stock report: which depot and article prefixes, the
 * stock-level and summary filters, the columns to show, and the availability, time and stocking
 * modes.
 */
namespace SelroTro.MotoDB
{
    public class DepotStockReportQuery
    {
        public int DepotId { get; set; }
        public string Prefixes { get; set; }
        public bool HasNonZeroStockLevels { get; set; }
        public bool HasSummary { get; set; }
        public int TotalStockFrom { get; set; }
        public string[] SelectedColumns { get; set; }
        public GoodsAvailability GoodsAvailability { get; set; }
        public TimeStockReport TimeStockReport { get; set; }
        public StockingType StockingType { get; set; }
    }
}
