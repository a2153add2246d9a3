/*
 * Filter values for a warehouse stock report. The shown where policy reads only
 * HasNonZeroStockLevels; TimeStockReport is the same type the report factory switches on.
 */
namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where
{
    public class StockReportFilters
    {
        public int DepotId { get; set; }

        public bool HasNonZeroStockLevels { get; set; }

        public int TotalStockFrom { get; set; }

        public GoodsAvailability GoodsAvailability { get; set; }

        public StockingType StockingType { get; set; }

        public TimeStockReport TimeStockReport { get; set; }

        public string Prefixes { get; set; }
    }
}
