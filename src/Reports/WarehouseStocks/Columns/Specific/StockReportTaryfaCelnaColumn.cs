/*
 * Passes a.taryfa_celna through to t.taryfa_celna; the mode argument is accepted but does not
 * change either text.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportTaryfaCelnaColumn : ColumnBase
    {
        public StockReportTaryfaCelnaColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.taryfa_celna";

            BasicSelect = "a.taryfa_celna";
        }
    }
}
