/*
 * Supplies the current-time report builders. The select side emits each column's ExtendedSelect
 * text and the where side is an ExtendedWhereBuilder. StockOnCurrentTimeReportQueryBuilder applies
 * them to the outer query that wraps the inner rows.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Builders;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Policies;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Policies;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime.Policies.Report
{
    public class StockOnCurrentTimeQueryBuilderProvider : IStockReportQueryBuilderFactory
    {
        public ISelectQueryBuilder CreateSelectBuilder()
        {
            return new BasicSelectQueryBuilder(new ExtendedSelectPolicy());
        }

        public IStockReportWhereBuilderPolicy CreateWhereBuilder()
        {
            return new ExtendedWhereBuilder();
        }
    }
}
