/*
 * Passes a.indeks_2 through to t.indeks_2 unchanged; with no mode argument the text is the same
 * for every report.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportIndex2Column : ColumnBase
    {
        public StockReportIndex2Column()
        {
            ExtendedSelect = "t.indeks_2";

            BasicSelect = "a.indeks_2";
        }
    }
}
