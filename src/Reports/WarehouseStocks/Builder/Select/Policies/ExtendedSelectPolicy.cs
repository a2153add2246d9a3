/*
 * Select policy that hands back each column's ExtendedSelect text. The current-time report
 * provider plugs it into BasicSelectQueryBuilder.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Policies
{
    public class ExtendedSelectPolicy : ISelectPolicy
    {        
        public string GenerateFrom(ColumnBase column)
        {
            return column.ExtendedSelect;
        }
    }
}
