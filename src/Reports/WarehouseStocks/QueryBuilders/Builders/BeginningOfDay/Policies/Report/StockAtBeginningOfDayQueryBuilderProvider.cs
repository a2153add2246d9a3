/*
 * Supplies the beginning-of-day report builders. The select builder takes each column's
 * BasicSelect text, and the where builder is a BasicWhereBuilder. Each call returns a new
 * instance, so condition text built for one query does not carry over into another.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Builders;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Policies;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Policies;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.BeginningOfDay.Policies.Report
{
    public class StockAtBeginningOfDayQueryBuilderProvider : IStockReportQueryBuilderFactory
    {
        public ISelectQueryBuilder CreateSelectBuilder()
        {
            return new BasicSelectQueryBuilder(new BasicSelectPolicy());
        }

        public IStockReportWhereBuilderPolicy CreateWhereBuilder()
        {
            return new BasicWhereBuilder();
        }
    }
}
