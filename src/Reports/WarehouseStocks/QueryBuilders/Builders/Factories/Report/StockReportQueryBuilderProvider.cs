/*
 * Maps a report time to the provider of select and where builders for row-level report queries.
 * CurrentTime gives the extended pair and BeginningOfDay the basic pair.
 */
using System;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.BeginningOfDay.Policies.Report;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime.Policies.Report;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.Factories.Report
{
    public class StockReportQueryBuilderProvider : IQueryBuilderReportFactory
    {
        public IStockReportQueryBuilderFactory CreateFor(TimeStockReport timeStockReport)
        {
            switch(timeStockReport)
            {
                case TimeStockReport.CurrentTime:
                    return new StockOnCurrentTimeQueryBuilderProvider();
                case TimeStockReport.BeginningOfDay:
                    return new StockAtBeginningOfDayQueryBuilderProvider();
                default:
                    // Any other enum value throws an ArgumentException with no message, so each
                    // new TimeStockReport member needs its own case here.
                    throw new ArgumentException();
            }
        }
    }
}
