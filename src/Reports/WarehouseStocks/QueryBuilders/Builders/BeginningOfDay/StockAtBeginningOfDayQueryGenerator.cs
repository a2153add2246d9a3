/*
 * Entry point for beginning-of-day stock queries. Each method first resolves the selected column
 * names into beginning-of-day column objects for the filters' stocking type. It then hands them to
 * either the row-report builder or the summary builder, which produces the SQL text. No state is
 * kept between calls.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.BeginningOfDay.Policies.Report.Builder;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.BeginningOfDay.Policies.Summary.Builder;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.BeginningOfDay
{
    public class StockAtBeginningOfDayQueryGenerator : IStockReportQueryGenerator
    {
        public string GenerateQueryForReport(string[] selectedColumns, StockReportFilters filters)
        {
            var beginningOfDayReportQueryBuilder = new StockAtBeginningOfDayReportQueryBuilder(LoadColumns(selectedColumns, filters));

            return beginningOfDayReportQueryBuilder.GenerateQuery(filters);
        }

        public string GenerateQueryForReportSummary(string[] selectedColumns, StockReportFilters filters)
        {
            var stockOnBeginningOfDayReportSummaryQueryBuilder = new StockAtBeginningOfDayReportSummaryQueryBuilder(LoadColumns(selectedColumns, filters));
            return stockOnBeginningOfDayReportSummaryQueryBuilder.GenerateQuery(filters);
        }

        /// <summary>
        /// A new StockReportColumnCreator is made per call, tied to BeginningOfDay, so the column
        /// definitions match the stany_magazynowe tables used in the templates.
        /// </summary>
        private ColumnBase[] LoadColumns(string[] selectedColumns, StockReportFilters filters)
        {
            var columnCreator = new StockReportColumnCreator(TimeStockReport.BeginningOfDay);

            return columnCreator.LoadColumns(selectedColumns, filters.StockingType);
        }
    }
}
