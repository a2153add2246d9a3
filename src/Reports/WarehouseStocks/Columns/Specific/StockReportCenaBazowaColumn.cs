/*
 * Passes a.cena_bazowa through to t.cena_bazowa in every mode, since the constructor takes no
 * mode.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportCenaBazowaColumn : ColumnBase
    {
        public StockReportCenaBazowaColumn()
        {
            ExtendedSelect = "t.cena_bazowa";

            BasicSelect = "a.cena_bazowa";
        }
    }
}
