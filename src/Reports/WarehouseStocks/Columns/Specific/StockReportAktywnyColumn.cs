/*
 * Defines the Aktywny column: a.aktywny in the inner select and t.aktywny outside, with Name set
 * to match.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportAktywnyColumn : ColumnBase
    {
        public StockReportAktywnyColumn()
        {
            Name = "Aktywny";

            ExtendedSelect = "t.aktywny";

            BasicSelect = "a.aktywny";
        }
    }
}
