/*
 * Passes a.bank_zastawu through to t.bank_zastawu; the mode argument is taken but has no effect on
 * either text.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportBankZastawuColumn : ColumnBase
    {
        public StockReportBankZastawuColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.bank_zastawu";

            BasicSelect = "a.bank_zastawu";
        }
    }
}
