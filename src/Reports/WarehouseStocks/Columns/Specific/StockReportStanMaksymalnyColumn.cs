/*
 * Supplies stan_maksymalny from m in Current mode and from an unqualified column of that name
 * otherwise; no rename is needed, so the outer select reads t.stan_maksymalny.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportStanMaksymalnyColumn : ColumnBase
    {
        public StockReportStanMaksymalnyColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.stan_maksymalny";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "m.stan_maksymalny"
                              : "stan_maksymalny";
        }
    }
}
