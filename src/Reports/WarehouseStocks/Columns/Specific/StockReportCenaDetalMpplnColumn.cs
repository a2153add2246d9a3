/*
 * Reads cena_detal_mp_pln from alias a in Current mode and from sm otherwise; the outer text is
 * always t.cena_detal_mp_pln, so no rename is needed.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportCenaDetalMpplnColumn : ColumnBase
    {
        public StockReportCenaDetalMpplnColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.cena_detal_mp_pln";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "a.cena_detal_mp_pln"
                              : "sm.cena_detal_mp_pln";
        }
    }
}
