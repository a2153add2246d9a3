/*
 * Produces a string fragment from a single ColumnBase.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts
{
    public interface ISelectPolicy
    {
        string GenerateFrom(ColumnBase column);

    }

}
