/*
 * Supplies the Stan_PzW quantity. In Current mode a scalar subquery sums p.ilosc_na_stanie over
 * pozycja rows joined to dokument_mag with rodzaj '(' for the same warehouse and article, and
 * coalesce turns an empty sum into 0. Other modes read sm.stan_PzW.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportStanPzwColumn : ColumnBase
    {
        public StockReportStanPzwColumn(TimeStockReport timeStockReport)
        {
            Name = "Stan_PzW";

            ExtendedSelect = "t.stan_pzw";

            // The Stan_Calkowity column embeds this unaliased form in its arithmetic, so it must
            // match BasicSelect except for the trailing alias.
            SelectWithoutAlias = timeStockReport == TimeStockReport.Current
                              ? "(SELECT coalesce(sum( p.ilosc_na_stanie ), 0) ilosc_na_stanie FROM " +
                                " pozycja p join dokument_mag d on p.dokmag_id = d.dokmag_id and" +
                                " d.rodzaj = '(' and nr_magazynu = m.nr_magazynu and p.art_id = a.art_id) "
                              : "sm.stan_PzW";

            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "(SELECT coalesce(sum( p.ilosc_na_stanie ), 0) ilosc_na_stanie FROM " +
                                " pozycja p join dokument_mag d on p.dokmag_id = d.dokmag_id and" +
                                " d.rodzaj = '(' and nr_magazynu = m.nr_magazynu and p.art_id = a.art_id) stan_pzw"
                              : "sm.stan_PzW";
        }
    }
}
