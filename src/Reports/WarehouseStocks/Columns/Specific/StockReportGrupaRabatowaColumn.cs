/*
 * Supplies GrupaRabatowa. In Current mode a scalar subquery fetches s_grupa_rabatowa.nazwa for the
 * article's nr_grupy_rabatowej, giving NULL when none matches; other modes select the stored
 * grupa_rabatowa.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportGrupaRabatowaColumn : ColumnBase
    {
        public StockReportGrupaRabatowaColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.GrupaRabatowa";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "(select g.nazwa from s_grupa_rabatowa g where g.nr_grupy_rabatowej = a.nr_grupy_rabatowej) GrupaRabatowa"
                              : "grupa_rabatowa";
        }
    }
}
