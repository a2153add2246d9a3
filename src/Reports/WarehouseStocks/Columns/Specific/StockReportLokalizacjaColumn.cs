/*
 * Supplies lokalizacja from m.lokalizacja in Current mode and from an unqualified lokalizacja
 * column otherwise; the name needs no rename, so the outer text is t.lokalizacja.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportLokalizacjaColumn : ColumnBase
    {
        public StockReportLokalizacjaColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.lokalizacja";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "m.lokalizacja"
                              : "lokalizacja";
        }
    }
}
