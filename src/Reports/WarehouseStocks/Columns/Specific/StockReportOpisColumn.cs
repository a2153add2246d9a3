/*
 * Passes opis outward after four nested replaces: ';' becomes ',', and line feed, carriage return
 * and '|' each become a space.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportOpisColumn : ColumnBase
    {
        public StockReportOpisColumn()
        {
            ExtendedSelect = "t.opis";

            BasicSelect = "replace(replace(replace(replace(a.opis,';',','),chr(10), ' '),chr(13),' '),'|',' ') opis";
        }
    }
}
