/*
 * Passes nazwa outward with ';' turned into ',' and line feeds, carriage returns and '|' turned
 * into spaces, so none of those characters reach the output.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportNazwaColumn : ColumnBase
    {
        public StockReportNazwaColumn()
        {
            ExtendedSelect = "t.nazwa";

            BasicSelect = "replace(replace(replace(replace(a.nazwa,';',','),chr(10), ' '),chr(13),' '),'|',' ') nazwa";
        }
    }
}
