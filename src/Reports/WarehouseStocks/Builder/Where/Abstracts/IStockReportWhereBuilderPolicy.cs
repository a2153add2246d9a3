/*
 * Builds the where part as a string from the chosen columns and the filters.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Abstracts
{
    public interface IStockReportWhereBuilderPolicy
    {

        string GenerateFrom(ColumnBase[] columns, StockReportFilters filters);

    }
}
