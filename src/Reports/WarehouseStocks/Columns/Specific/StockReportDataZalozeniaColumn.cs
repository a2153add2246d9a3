/*
 * Supplies DataZalozenia from a.data_zalozenia in both modes, but only Current mode wraps it in
 * date() to cut it to a calendar date; the outer select reads t.DataZalozenia.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportDataZalozeniaColumn : ColumnBase
    {
        public StockReportDataZalozeniaColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.DataZalozenia";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "date(a.data_zalozenia) DataZalozenia"
                              : "a.data_zalozenia DataZalozenia";
        }
    }
}
