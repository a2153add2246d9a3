/*
 * Maps a report time to the provider of summary-query builders. Both cases give SUM aggregates
 * with BasicWhereBuilder, and the columns come from the matching report time.
 */
using System;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.BeginningOfDay.Policies.Summary;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime.Policies.Summary;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.Factories.Summary
{
    public class StockReportSummaryQueryBuilderProvider : IQueryBuilderReportFactory
    {
        public IStockReportQueryBuilderFactory CreateFor(TimeStockReport timeStockReport)
        {
            switch(timeStockReport)
            {
                case TimeStockReport.CurrentTime:
                    return new StockOnCurrentTimeReportSummaryQueryBuilderProvider();
                case TimeStockReport.BeginningOfDay:
                    return new StockAtBeginningOfDayReportSummaryQueryBuilderProvider();
                default:
                    // Any TimeStockReport value without a case throws an ArgumentException with no
                    // message.
                    throw new ArgumentException();
            }
        }
    }
}
