/*
 * Supplies cena_zbytu_netto. In Current mode it renames a.podstawowa_cena_zbytu to that name, so
 * the outer t.cena_zbytu_netto reference finds it in either mode.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportCenaZbytuNettoColumn : ColumnBase
    {
        public StockReportCenaZbytuNettoColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.cena_zbytu_netto";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "a.podstawowa_cena_zbytu cena_zbytu_netto"
                              : "cena_zbytu_netto";
        }
    }
}
