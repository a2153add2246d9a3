/*
 * Supplies stan_minimalny from m.stan_minimalny in Current mode and from the unqualified column
 * otherwise; both keep the same name, so the outer select reads t.stan_minimalny.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportStanMinimalnyColumn : ColumnBase
    {
        public StockReportStanMinimalnyColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.stan_minimalny";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "m.stan_minimalny"
                              : "stan_minimalny";
        }
    }
}
