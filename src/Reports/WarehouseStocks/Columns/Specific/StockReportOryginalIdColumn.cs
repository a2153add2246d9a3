/*
 * Passes nr_oryginalu outward with ';' replaced by ',' and line feeds, carriage returns and '|'
 * replaced by spaces, in every report mode.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportOryginalIdColumn : ColumnBase
    {
        public StockReportOryginalIdColumn()
        {
            ExtendedSelect = "t.nr_oryginalu";

            BasicSelect = "replace(replace(replace(replace(a.nr_oryginalu,';',','),chr(10), ' '),chr(13),' '),'|',' ') nr_oryginalu";
        }
    }
}
