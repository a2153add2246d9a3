/*
 * Passes a.ilosc_w_opakowaniu through to t.ilosc_w_opakowaniu; the constructor takes no mode, so
 * both texts are fixed.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportIloscWOpakowaniuColumn : ColumnBase
    {
        public StockReportIloscWOpakowaniuColumn()
        {
            ExtendedSelect = "t.ilosc_w_opakowaniu";

            BasicSelect = "a.ilosc_w_opakowaniu";
        }
    }
}
