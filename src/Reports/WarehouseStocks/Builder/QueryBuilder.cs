/*
 * Builds a stock report SQL statement by starting from a template's SELECT, FROM, WHERE and GROUP
 * BY text, appending generated select columns and where conditions, and joining the four parts
 * with spaces. The select and where policies come from a factory at construction. The four
 * StringBuilder fields are shared between the private steps, and each BuildQuery call re-creates
 * them, so the steps must run in the order initialize, prepare, compose.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using System.Text;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder
{
    public class QueryBuilder
    {
        private readonly ISelectQueryBuilder                 _selectBuilder;
        private readonly IStockReportWhereBuilderPolicy  _whereBuilder;
        
        /// <summary>
        /// Replaced on every BuildQuery call; they hold only the statement being built.
        /// </summary>
        private          StringBuilder _selectQueryBuilder;
        private          StringBuilder _fromQueryBuilder;
        private          StringBuilder _whereQueryBuilder;
        private          StringBuilder _groupByQueryBuilder;
        
        /// <summary>
        /// The factory is consulted once, so every query built by this instance uses the same
        /// select and where policies.
        /// </summary>
        public QueryBuilder(IStockReportQueryBuilderFactory builderPolicyFactory)
        {
            _selectBuilder = builderPolicyFactory.CreateSelectBuilder();
            _whereBuilder  = builderPolicyFactory.CreateWhereBuilder();
        }

        /// <summary>
        /// Only the SELECT and WHERE parts are extended; the FROM and GROUP BY parts come from the
        /// template unchanged.
        /// </summary>
        public string BuildQuery(QueryTemplate queryTemplate, ColumnBase[] columns, StockReportFilters filters)
        {
            InitializeQueryBuildersFrom(queryTemplate);

            PrepareQuery(columns, filters);

            return ComposeQuery();
        }

        private void InitializeQueryBuildersFrom(QueryTemplate queryTemplate)
        {
            _selectQueryBuilder    = new StringBuilder(queryTemplate.SelectQuery);
            _fromQueryBuilder      = new StringBuilder(queryTemplate.FromQuery);
            _whereQueryBuilder     = new StringBuilder(queryTemplate.WhereQuery);
            _groupByQueryBuilder   = new StringBuilder(queryTemplate.GroupByQuery);
        }

        private void PrepareQuery(ColumnBase[] columns, StockReportFilters filters)
        {
            _selectQueryBuilder.Append(_selectBuilder.GenerateBy(columns, filters));
            // The policy output is appended straight after the template's WHERE text. A policy
            // whose output starts with "AND", like ExtendedWhereBuilder, needs that text to
            // already end in a condition.
            _whereQueryBuilder.Append(_whereBuilder.GenerateFrom(columns, filters));
        }

        private string ComposeQuery()
        {
            // A null template part turns into empty text here, and an empty GROUP BY leaves only a
            // trailing space.
            return $"{_selectQueryBuilder} {_fromQueryBuilder} {_whereQueryBuilder} {_groupByQueryBuilder}";
        }
    }
}
