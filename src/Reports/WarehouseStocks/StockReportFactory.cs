/*
 * Maps the stock report time choice to a query generator: current time or beginning of day. Any
 * other value throws an ArgumentException with no message, and each call returns a new generator.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.BeginningOfDay;
using SelroTro.MotoDB.Reports.WarehouseStocks.QueryBuilders.Builders.CurrentTime;
using System;

namespace SelroTro.MotoDB.Reports.WarehouseStocks
{
    public class StockReportFactory : IStockReportFactory
    {
        public IStockReportQueryGenerator CreateBy(TimeStockReport timeStockReport)
        {
            switch (timeStockReport)
            {
                case TimeStockReport.CurrentTime:
                    return new StockOnCurrentTimeQueryGenerator();

                case TimeStockReport.BeginningOfDay:
                    return new StockAtBeginningOfDayQueryGenerator();

                default:
                    throw new ArgumentException();
            }
        }
    }
}
