/*
 * Supplies TowarKaucjowany. Current mode gives 'N' when a.kaucja is NULL or 0 and 'T' for any
 * other amount, so 12.5 gives 'T'; other modes select the stored towar_kaucjowany.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportTowarKaucjonowanyColumn : ColumnBase
    {
        public StockReportTowarKaucjonowanyColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.TowarKaucjowany";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "CASE COALESCE (a.kaucja, 0) WHEN 0 THEN 'N' ELSE 'T' END TowarKaucjowany"
                              : "towar_kaucjowany";
        }
    }
}
