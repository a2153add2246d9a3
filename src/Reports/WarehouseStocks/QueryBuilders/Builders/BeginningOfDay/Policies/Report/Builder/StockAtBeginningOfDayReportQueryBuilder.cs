/*
 * Builds the row-level beginning-of-day report query over artykul joined to stany_magazynowe for
 * one depot. The constructor fixes the template's base clauses. GenerateQuery takes the
 * beginning-of-day builder pair (basic select, basic where) from the report provider and lets
 * QueryBuilder add the column list and filter conditions.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.Factories.Report;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.BeginningOfDay.Policies.Report.Builder
{
    public class StockAtBeginningOfDayReportQueryBuilder : StockReportQueryBuilderBase
    {
        public StockAtBeginningOfDayReportQueryBuilder(ColumnBase[] columns) : base(columns)
        {
            // The trailing spaces in WhereQuery keep appended "AND ..." fragments separate.
            // :DepotId is a named parameter whose value is bound when the query runs.
            QueryTemplate = new QueryTemplate
            {
                SelectQuery = "SELECT ", 
                FromQuery = "FROM artykul a, stany_magazynowe sm ",
                WhereQuery = "WHERE a.art_id = sm.art_id AND sm.nr_magazynu = :DepotId  ",
            };
        }

        public override string GenerateQuery(StockReportFilters filters)
        {
            QueryBuilder = new QueryBuilder(new StockReportQueryBuilderProvider().CreateFor(TimeStockReport.BeginningOfDay));
            return QueryBuilder.BuildQuery(QueryTemplate, Columns, filters);
        }
    }
}
