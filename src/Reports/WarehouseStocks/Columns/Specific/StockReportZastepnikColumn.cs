/*
 * Defines the stock report substitute column. The extended query reads t.zastepnik, while the
 * basic one looks up the indeks of the article referenced by a.id_zastepnika.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportZastepnikColumn : ColumnBase
    {
        public StockReportZastepnikColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.zastepnik";
            BasicSelect = "(SELECT zas.indeks FROM artykul zas WHERE zas.art_id = a.id_zastepnika) Zastepnik";
        }
    }
}
