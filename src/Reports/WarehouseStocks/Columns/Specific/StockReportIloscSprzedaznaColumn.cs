/*
 * Passes a.ilosc_sprzedazna through to t.ilosc_sprzedazna; the constructor takes no mode, so the
 * text is fixed.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportIloscSprzedaznaColumn : ColumnBase
    {
        public StockReportIloscSprzedaznaColumn()
        {
            ExtendedSelect = "t.ilosc_sprzedazna";

            BasicSelect = "a.ilosc_sprzedazna";
        }
    }
}
