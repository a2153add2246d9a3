/*
 * Supplies WalutaZbytu. In Current mode the inner select carries a.nr_waluty_zbytu as wal, and the
 * outer select prefixes it with 'WalutaZbytu^', so 5 gives 'WalutaZbytu^5'. Other modes read
 * waluta_zbytu as stored.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportWalutaZbytuColumn : ColumnBase
    {
        public StockReportWalutaZbytuColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = timeStockReport == TimeStockReport.Current
                                 ? "'WalutaZbytu^'||t.wal WalutaZbytu"
                                 : "t.waluta_zbytu";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "a.nr_waluty_zbytu wal"
                              : "waluta_zbytu";
        }
    }
}
