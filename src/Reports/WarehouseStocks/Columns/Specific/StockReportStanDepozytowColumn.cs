/*
 * Supplies stan_depozytow. In Current mode it renames m.stan_rezerwacji to that name; other modes
 * select the stored stan_depozytow. The outer select reads t.stan_depozytow.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportStanDepozytowColumn : ColumnBase
    {
        public StockReportStanDepozytowColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.stan_depozytow";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "m.stan_rezerwacji stan_depozytow"
                              : "stan_depozytow";
        }
    }
}
