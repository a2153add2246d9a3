/*
 * Supplies id_grupy_rabatowej. In Current mode it renames a.nr_grupy_rabatowej to that name, so
 * the outer t.id_grupy_rabatowej reference resolves in every mode.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportGrupaRabatowaIdColumn : ColumnBase
    {
        public StockReportGrupaRabatowaIdColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.id_grupy_rabatowej";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "a.nr_grupy_rabatowej id_grupy_rabatowej"
                              : "id_grupy_rabatowej";
        }
    }
}
