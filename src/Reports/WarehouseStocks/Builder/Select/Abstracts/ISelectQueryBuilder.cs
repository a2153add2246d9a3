/*
 * Builds the select part as a string from every chosen ColumnBase and the report filters.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts
{


    public interface ISelectQueryBuilder
    {
        string GenerateBy(ColumnBase[] columns, StockReportFilters filters);

    }

}
