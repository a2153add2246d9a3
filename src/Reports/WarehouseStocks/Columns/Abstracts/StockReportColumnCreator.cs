/*
 * Turns a list of column names into column objects for one report mode by passing each name to
 * ColumnFactory, together with the stored TimeStockReport and the given StockingType.
 */
using System.Linq;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts
{
    public class StockReportColumnCreator
    {
        private readonly TimeStockReport _timeStockReport;

        public StockReportColumnCreator(TimeStockReport timeStockReport)
        {
            _timeStockReport = timeStockReport;
        }

        /// <summary>
        /// Keeps the input order; an unknown name makes the factory throw, so the caller gets no
        /// partial array.
        /// </summary>
        public ColumnBase[] LoadColumns(string[] columnsName, StockingType stockingType)
        {
            return columnsName.Select(columnName => CreateColumn(columnName, stockingType)).ToArray();
        }

        private ColumnBase CreateColumn(string columnName, StockingType stockingType)
        {
            return ColumnFactory.CreateColumn(columnName, _timeStockReport, stockingType);
        }
    }
}
