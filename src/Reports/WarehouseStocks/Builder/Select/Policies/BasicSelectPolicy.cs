/*
 * Select policy that hands back each column's BasicSelect text unchanged. The beginning-of-day
 * providers use it with BasicSelectQueryBuilder.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Policies
{
    public class BasicSelectPolicy : ISelectPolicy
    {        
        public string GenerateFrom(ColumnBase column)
        {
            return column.BasicSelect;
        }
    }
}
