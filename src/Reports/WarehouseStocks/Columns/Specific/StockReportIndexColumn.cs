/*
 * Passes a.indeks through to t.indeks; with no mode argument the text never changes.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportIndexColumn : ColumnBase
    {
        public StockReportIndexColumn()
        {
            ExtendedSelect = "t.indeks";

            BasicSelect = "a.indeks";
        }
    }
}
