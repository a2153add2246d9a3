/*
 * Entry point for current-time stock queries. Each method resolves the selected column names into
 * current-time column objects for the filters' stocking type. It then passes them either to the
 * two-level report builder or to the single-level summary builder and returns the SQL text. The
 * generator holds no state.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime.Policies.Report.Builder;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime.Policies.Summary.Builder;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime
{
    public class StockOnCurrentTimeQueryGenerator : IStockReportQueryGenerator
    {
        public string GenerateQueryForReport(string[] selectedColumns, StockReportFilters filters)
        {
            var stockOnCurrentTimeReportQueryBuilder = new StockOnCurrentTimeReportQueryBuilder(LoadColumns(selectedColumns, filters));

            return stockOnCurrentTimeReportQueryBuilder.GenerateQuery(filters);
        }

        public string GenerateQueryForReportSummary(string[] selectedColumns, StockReportFilters filters)
        {
            var stockOnCurrentTimeReportSummaryQueryBuilder = new StockOnCurrentTimeReportSummaryQueryBuilder(LoadColumns(selectedColumns, filters));

            return stockOnCurrentTimeReportSummaryQueryBuilder.GenerateQuery(filters);
        }

        /// <summary>
        /// The column creator is tied to CurrentTime. Even so, the report builder also uses these
        /// columns for its inner beginning-of-day pass.
        /// </summary>
        private ColumnBase[] LoadColumns(string[] selectedColumns, StockReportFilters filters)
        {
            var columnCreator = new StockReportColumnCreator(TimeStockReport.CurrentTime);

            return columnCreator.LoadColumns(selectedColumns, filters.StockingType);
        }
    }
}
