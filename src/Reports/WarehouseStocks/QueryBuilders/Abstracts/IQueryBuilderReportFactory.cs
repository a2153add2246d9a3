/*
 * Returns the IStockReportQueryBuilderFactory chosen for a given TimeStockReport.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Abstracts
{
    public interface IQueryBuilderReportFactory
    {
        IStockReportQueryBuilderFactory CreateFor(TimeStockReport timeStockReport);

    }
}
