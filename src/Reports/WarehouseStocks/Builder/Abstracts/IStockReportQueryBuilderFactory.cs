/*
 * Creates a select-part builder and a where-part policy for stock report queries; both take
 * ColumnBase arrays and StockReportFilters.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Abstracts
{
    public interface IStockReportQueryBuilderFactory
    {
        ISelectQueryBuilder CreateSelectBuilder();

        IStockReportWhereBuilderPolicy CreateWhereBuilder();

    }
}
