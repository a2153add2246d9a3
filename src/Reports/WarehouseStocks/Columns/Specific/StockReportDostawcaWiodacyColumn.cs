/*
 * Supplies DostawcaWiodacy. In Current mode a scalar subquery takes kontrahent.skrot for
 * a.id_dostawcy_wiodacego, giving NULL when no kontrahent row matches; other modes read
 * a.dostawca_wiodacy directly.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportDostawcaWiodacyColumn : ColumnBase
    {
        public StockReportDostawcaWiodacyColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.DostawcaWiodacy";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "(select k.skrot from kontrahent k where k.kontr_id = a.id_dostawcy_wiodacego) DostawcaWiodacy"
                              : "a.dostawca_wiodacy";
        }
    }
}
