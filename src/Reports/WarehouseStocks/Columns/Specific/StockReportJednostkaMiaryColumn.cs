/*
 * Supplies JednostkaMiary. In Current mode a scalar subquery reads s_jednostka_miary.oznaczenie
 * for the article's nr_jednostki_miary, giving NULL when none matches; other modes select the
 * stored jednostka_miary.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportJednostkaMiaryColumn : ColumnBase
    {
        public StockReportJednostkaMiaryColumn(TimeStockReport timeStockReport)
        {
            ExtendedSelect = "t.JednostkaMiary";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "(select j.oznaczenie from s_jednostka_miary j where j.nr_jednostki_miary = a.nr_jednostki_miary) JednostkaMiary"
                              : "jednostka_miary";
        }
    }
}
