/*
 * Builds the current-time report query in two layers. The inner query reads artykul joined to
 * magazyn for one depot, using the beginning-of-day builders: basic select and basic where. The
 * outer query wraps that result as derived table t and applies the current-time builders, extended
 * select and ExtendedWhereBuilder, to the same columns and filters.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.Factories.Report;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime.Policies.Report.Builder
{
    public class StockOnCurrentTimeReportQueryBuilder : StockReportQueryBuilderBase
    {
        public StockOnCurrentTimeReportQueryBuilder(ColumnBase[] columns): base(columns)
        {
            // a.art_id is always placed first in the inner SELECT, ahead of the generated column
            // list.
            QueryTemplate = new QueryTemplate
                {
                    SelectQuery = "SELECT a.art_id, ",
                    FromQuery = "FROM artykul a, magazyn m ",
                    WhereQuery = "WHERE a.art_id = m.art_id AND m.nr_magazynu = :DepotId  ",
                };
        }

        public override string GenerateQuery(StockReportFilters filters)
        {
            var queryBuilderFactory = new StockReportQueryBuilderProvider();

            QueryBuilder = new QueryBuilder(queryBuilderFactory.CreateFor(TimeStockReport.BeginningOfDay));

            // The inner query already carries the basic filter conditions.
            var innerQuery = QueryBuilder.BuildQuery(QueryTemplate, Columns, filters);

            // "WHERE 1=1" gives the outer where builder a clause its AND fragments can follow.
            var outsideQueryTemplate = new QueryTemplate
                {
                    SelectQuery = "SELECT ",
                    FromQuery   = "FROM (" + innerQuery + ") t",
                    WhereQuery  = " WHERE 1=1 ",
                };

            // This replaces the inner QueryBuilder in the field, so after the call the field holds
            // only the outer one.
            QueryBuilder = new QueryBuilder(queryBuilderFactory.CreateFor(TimeStockReport.CurrentTime));

            return QueryBuilder.BuildQuery(outsideQueryTemplate, Columns, filters);
        }
    }
}
