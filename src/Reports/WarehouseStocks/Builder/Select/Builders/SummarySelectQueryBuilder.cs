/*
 * Builds a fixed two-aggregate SELECT list for summary queries and ignores the columns passed in.
 * It creates its own price and total-stock columns from the report time given at construction and
 * the filters' stocking type.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Select.Builders
{
    public class SummarySelectQueryBuilder : ISelectQueryBuilder
    {
        private readonly TimeStockReport _timeStockReport;

        public SummarySelectQueryBuilder(TimeStockReport timeStockReport)
        {
            _timeStockReport = timeStockReport;
        }

        public string GenerateBy(ColumnBase[] columns, StockReportFilters filters)
        {
            var purchasePriceColumn = ColumnFactory.CreateColumn("Cena_Zakupu_Netto_Pln", _timeStockReport, filters.StockingType);
            var totalStockColumn = ColumnFactory.CreateColumn("Stan_Calkowity", _timeStockReport, filters.StockingType);
            
            // Produces "SUM (price * stock) suma, SUM (stock) suma_calkowita": the stock value and
            // the total quantity. The alias-free form of each column is used because each one sits
            // inside an expression.
            return "SUM (" + purchasePriceColumn.SelectWithoutAlias + " * " + totalStockColumn.SelectWithoutAlias + 
                ") suma, SUM (" + totalStockColumn.SelectWithoutAlias + ") suma_calkowita";
        }
    }
}
