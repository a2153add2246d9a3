/*
 * Builds the column list of a SELECT clause from the report's columns. An injected ISelectPolicy
 * chooses which SQL text each column contributes, and the results are joined with ", ".
 */
using System.Linq;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Builders
{
    public class BasicSelectQueryBuilder : ISelectQueryBuilder
    {
        private readonly ISelectPolicy _selectPolicy;

        public BasicSelectQueryBuilder(ISelectPolicy selectPolicy)
        {
            _selectPolicy = selectPolicy;
        }


        public string GenerateBy(ColumnBase[] columns, StockReportFilters filters)
        {
            // Columns whose policy text is null or empty are dropped before joining, so they leave
            // no empty slot between commas. An empty array gives "".
            var toSelectQueryFromColumns = columns.Select(column => _selectPolicy.GenerateFrom(column)).Where(selectColumnQuery => !string.IsNullOrEmpty(selectColumnQuery));

            return string.Join(", ", toSelectQueryFromColumns);
        }
    }
}
