/*
 * Defines the Prefiks stock report column, selecting t.prefiks in the extended query and a.prefiks
 * in the basic one.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportPrefixColumn:ColumnBase
    {
        public StockReportPrefixColumn()
        {
            Name = "Prefiks";
            ExtendedSelect = "t.prefiks";
            BasicSelect = "a.prefiks";
        }
    }
}
