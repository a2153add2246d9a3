/*
 * Builds the current-time summary query: SUM aggregates of stock value and quantity over artykul
 * joined to magazyn for one depot. Unlike the current-time report, it is a single-level query. The
 * summary provider supplies SummarySelectQueryBuilder with current-time columns and a
 * BasicWhereBuilder.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.Factories.Summary;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime.Policies.Summary.Builder
{
    public class StockOnCurrentTimeReportSummaryQueryBuilder : StockReportQueryBuilderBase
    {
        public StockOnCurrentTimeReportSummaryQueryBuilder(ColumnBase[] columns) : base(columns)
        {
            // The base WHERE holds the join and the :DepotId parameter; filter fragments follow
            // after the trailing spaces.
            QueryTemplate = new QueryTemplate
            {
                SelectQuery = " SELECT  ", 
                FromQuery = " FROM artykul a, magazyn m ",
                WhereQuery = " WHERE a.art_id = m.art_id AND m.nr_magazynu = :DepotId  ",
            };
        }

        public override string GenerateQuery(StockReportFilters filters)
        {
            QueryBuilder = new QueryBuilder(new StockReportSummaryQueryBuilderProvider().CreateFor(TimeStockReport.CurrentTime));
            return QueryBuilder.BuildQuery(QueryTemplate, Columns, filters);
        }
    }
}
