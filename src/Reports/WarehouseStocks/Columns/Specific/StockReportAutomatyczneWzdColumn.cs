/*
 * Passes a.automatyczne_wzd from the inner select to t.automatyczne_wzd outside; the mode argument
 * is accepted but not read, so both texts are fixed.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportAutomatyczneWzdColumn : ColumnBase
    {
        public StockReportAutomatyczneWzdColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.automatyczne_wzd";

            BasicSelect = "a.automatyczne_wzd";
        }
    }
}
