/*
 * Supplies the StawkaVat column. In Current mode a scalar subquery looks up procent_vat in
 * s_stawka_vat by the article's nr_stawki_vat, giving NULL when no rate matches; other modes
 * select the stored stawka_vat.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportCenaStawkaVatColumn : ColumnBase
    {
        public StockReportCenaStawkaVatColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.StawkaVat";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "(select s.procent_vat from s_stawka_vat s where s.nr_stawki_vat = a.nr_stawki_vat) StawkaVat"
                              : "stawka_vat";
        }
    }
}
