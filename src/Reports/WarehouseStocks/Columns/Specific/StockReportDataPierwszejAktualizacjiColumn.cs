/*
 * Supplies data_pierwszej_aktualizacji. In Current mode the unqualified data_pierwszej_pz column
 * is renamed to that name; other modes read the column as stored. The outer select reads the value
 * through t.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportDataPierwszejAktualizacjiColumn : ColumnBase
    {
        public StockReportDataPierwszejAktualizacjiColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.data_pierwszej_aktualizacji";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "data_pierwszej_pz data_pierwszej_aktualizacji"
                              : "data_pierwszej_aktualizacji";
        }
    }
}
