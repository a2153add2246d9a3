/*
 * Passes nr_dostawcy outward after replacing ';' with ',' and line feeds, carriage returns and '|'
 * with spaces, so the text holds none of those characters.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportDostawcaIdColumn : ColumnBase
    {
        public StockReportDostawcaIdColumn()
        {
            ExtendedSelect = "t.nr_dostawcy";

            BasicSelect = "replace(replace(replace(replace(a.nr_dostawcy,';',','),chr(10), ' '),chr(13),' '),'|',' ') nr_dostawcy";
        }
    }
}
