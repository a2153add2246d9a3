/*
 * Passes a.nr_cyvedor through to t.nr_cyvedor; the constructor takes no mode, so the text never
 * varies.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportCyvedorIdColumn : ColumnBase
    {
        public StockReportCyvedorIdColumn()
        {
            ExtendedSelect = "t.nr_cyvedor";

            BasicSelect = "a.nr_cyvedor";
        }
    }
}
