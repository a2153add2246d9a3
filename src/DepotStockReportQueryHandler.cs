/*
 * Builds a depot stock report as an array of text lines. Handle copies the query's filter settings
 * into one StockReportFilters object and asks the repository for the base report. When a summary
 * is requested, it also fetches summary lines with the same columns and filters and appends them
 * after the base lines.
 */
namespace SelroTro.MotoDB
{
    public class DepotStockReportQueryHandler
    {
        private readonly IDepotStockReportRepository _repository;

        public DepotStockReportQueryHandler(IDepotStockReportRepository repository)
        {
            _repository = repository;
        }

        public string[] Handle(DepotStockReportQuery query)
        {
            var filters = new Reports.WarehouseStocks.Builder.Where.StockReportFilters
            {
                GoodsAvailability = query.GoodsAvailability,
                HasNonZeroStockLevels = query.HasNonZeroStockLevels,
                Prefixes = query.Prefixes,
                StockingType = query.StockingType,
                TotalStockFrom = query.TotalStockFrom,
                TimeStockReport = query.TimeStockReport,
                DepotId = query.DepotId
            };

            var results = _repository.GetBaseReport(
                query.SelectedColumns,
                filters);

            if (!query.HasSummary)
            {
                return results.Report.ToArray();
            }

            return this.GetReportWithSummary(query, filters, results);
        }

        private string[] GetReportWithSummary(DepotStockReportQuery query, Reports.WarehouseStocks.Builder.Where.StockReportFilters filters, DepotStockReportQueryDTO results)
        {
            // The summary call takes results.FieldCounter from the base result, so the base report
            // must be fetched before it.
            var resultsSummary = _repository.GetSummaryReport(
                query.SelectedColumns,
                filters,
                results.FieldCounter);

            // Summary lines are added to the end of the base list, which is then copied into the
            // returned array.
            results.Report.AddRange(resultsSummary.Report);

            return results.Report.ToArray();
        }
    }
}
