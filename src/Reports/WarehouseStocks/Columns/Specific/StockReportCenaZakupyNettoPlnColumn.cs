/*
 * Supplies cena_zakupu_netto_pln, taken from m.cena_zakupu_srednia in Current mode and from the
 * stored column in other modes.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportCenaZakupyNettoPlnColumn : ColumnBase
    {
        public StockReportCenaZakupyNettoPlnColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.cena_zakupu_netto_pln";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "m.cena_zakupu_srednia cena_zakupu_netto_pln"
                              : "cena_zakupu_netto_pln";

            // The unaliased form lets other columns embed this value in arithmetic, so it must
            // stay the same expression as BasicSelect without its alias.
            SelectWithoutAlias = timeStockReport == TimeStockReport.Current
                              ? "m.cena_zakupu_srednia "
                              : "cena_zakupu_netto_pln";
        }
    }
}
