/*
 * Passes a.rotacja through to t.rotacja in every mode, since the constructor takes no mode
 * argument.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportRotacjaColumn : ColumnBase
    {
        public StockReportRotacjaColumn()
        {
            ExtendedSelect = "t.rotacja";

            BasicSelect = "a.rotacja";
        }
    }
}
