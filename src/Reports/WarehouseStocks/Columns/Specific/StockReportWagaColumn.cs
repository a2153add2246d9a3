/*
 * Reads waga from alias a in Current mode and from sm otherwise; the outer select always reads it
 * as t.waga.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportWagaColumn : ColumnBase
    {
        public StockReportWagaColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.waga";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "a.waga"
                              : "sm.waga";
        }
    }
}
