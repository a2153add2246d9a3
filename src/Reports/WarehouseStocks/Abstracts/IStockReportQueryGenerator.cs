/*
 * Builds query text for the stock report and for its summary from selected column names and
 * StockReportFilters.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Abstracts
{
    public interface IStockReportQueryGenerator
    {
        string GenerateQueryForReport(string[] columns, StockReportFilters filters);

        string GenerateQueryForReportSummary(string[] selectedColumns, StockReportFilters filters);

    }
}
