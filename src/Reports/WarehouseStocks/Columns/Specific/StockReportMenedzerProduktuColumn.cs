/*
 * Supplies MenadzerProduktu. In Current mode a scalar subquery reads uzytkownik.nazwisko_imie for
 * a.manager_uzyt_id, giving NULL if none matches; other modes select the stored menedzer_produktu.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportMenedzerProduktuColumn : ColumnBase
    {
        public StockReportMenedzerProduktuColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.MenadzerProduktu";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "(select u.nazwisko_imie from uzytkownik u where u.uzyt_id = a.manager_uzyt_id) MenadzerProduktu"
                              : "menedzer_produktu";
        }
    }
}
