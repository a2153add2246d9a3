/*
 * Returns the IStockReportQueryGenerator chosen for a given TimeStockReport.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks
{
    public interface IStockReportFactory
    {
        IStockReportQueryGenerator CreateBy(TimeStockReport timeStockReport);

    }
}
