/*
 * Passes a.producent through to t.producent; the constructor takes no mode, so the text never
 * varies.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportProducentColumn : ColumnBase
    {
        public StockReportProducentColumn()
        {
            ExtendedSelect = "t.producent";

            BasicSelect = "a.producent";
        }
    }
}
