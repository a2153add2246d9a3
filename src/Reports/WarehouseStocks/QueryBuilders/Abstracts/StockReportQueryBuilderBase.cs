/*
 * Base for the stock report query builders. It keeps the selected columns and a QueryTemplate that
 * subclasses fill in their constructors. Each subclass's GenerateQuery creates the QueryBuilder
 * and passes it the template, the columns and the filters.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Abstracts
{
    public abstract class StockReportQueryBuilderBase
    {
        protected QueryBuilder QueryBuilder;
        protected QueryTemplate QueryTemplate;
        protected ColumnBase[] Columns;

        protected StockReportQueryBuilderBase(ColumnBase[] columns)
        {
            Columns = columns;
        }

        public abstract string GenerateQuery(StockReportFilters filters);
    }
}
