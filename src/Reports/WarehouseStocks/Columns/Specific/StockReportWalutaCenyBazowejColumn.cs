/*
 * Supplies WalutaCenyBazowej. In Current mode the inner select carries a.nr_waluty_bazowej as
 * walB, and the outer select builds WalutaCenyBazowej^ followed by that number, so 3 gives
 * 'WalutaCenyBazowej^3'. Other modes pass waluta_ceny_bazowej through.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportWalutaCenyBazowejColumn : ColumnBase
    {
        public StockReportWalutaCenyBazowejColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = timeStockReport == TimeStockReport.Current
                                 ? "'WalutaCenyBazowej^'||t.walB WalutaCenyBazowej"
                                 : "t.Waluta_Ceny_Bazowej";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "a.nr_waluty_bazowej walB"
                              : "waluta_ceny_bazowej";
        }
    }
}
