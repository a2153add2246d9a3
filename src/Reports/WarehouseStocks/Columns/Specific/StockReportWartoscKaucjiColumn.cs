/*
 * Supplies wartosc_kaucji. In Current mode it renames a.kaucja to that name; other modes select
 * the stored column. The outer select reads it as t.wartosc_kaucji.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportWartoscKaucjiColumn : ColumnBase
    {
        public StockReportWartoscKaucjiColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.wartosc_kaucji";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "a.kaucja wartosc_kaucji"
                              : "wartosc_kaucji";
        }
    }
}
