/*
 * Supplies nr_hbase. Current mode fills it with a NULL literal under that name, so the outer
 * reference still resolves; other modes select the stored nr_hbase.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportHbaseIdColumn : ColumnBase
    {
        public StockReportHbaseIdColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "nr_hbase";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "null nr_hbase"
                              : "nr_hbase";
        }
    }
}
