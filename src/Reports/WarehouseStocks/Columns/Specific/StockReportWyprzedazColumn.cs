/*
 * Defines the stock report column for wyprzedaz, read as t.wyprzedaz in the extended query and
 * a.wyprzedaz in the basic one.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportWyprzedazColumn : ColumnBase
    {
        public StockReportWyprzedazColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.wyprzedaz";
            BasicSelect = "a.wyprzedaz";
        }
    }
}
