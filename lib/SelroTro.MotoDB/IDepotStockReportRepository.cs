/*
 * Builds stock report queries: a base one and a summary one, each from the chosen columns and
 * StockReportFilters.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;

namespace SelroTro.MotoDB
{
    public interface IDepotStockReportRepository
    {
        DepotStockReportQueryDTO GetBaseReport(string[] selectedColumns, StockReportFilters filters);
        DepotStockReportQueryDTO GetSummaryReport(string[] selectedColumns, StockReportFilters filters, int counter);
    }
}
