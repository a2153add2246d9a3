/*
 * Supplies stan_wz from m.stan_wz in Current mode and from an unqualified stan_wz otherwise; the
 * outer select reads it as t.stan_wz.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportStanWzColumn : ColumnBase
    {
        public StockReportStanWzColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.stan_wz";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "m.stan_wz"
                              : "stan_wz";
        }
    }
}
