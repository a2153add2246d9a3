/*
 * Supplies the current-time summary builders. The SUM aggregates are built from CurrentTime
 * columns, but the conditions come from BasicWhereBuilder rather than ExtendedWhereBuilder.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Builders;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Policies;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime.Policies.Summary
{
    public class StockOnCurrentTimeReportSummaryQueryBuilderProvider : IStockReportQueryBuilderFactory
    {
        public ISelectQueryBuilder CreateSelectBuilder()
        {
            return new SummarySelectQueryBuilder(TimeStockReport.CurrentTime);
        }

        public IStockReportWhereBuilderPolicy CreateWhereBuilder()
        {
            return new BasicWhereBuilder();
        }
    }
}
