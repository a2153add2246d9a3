/*
 * Builds the stan_calkowity column from the total stock and the Stan_PzW quantity, and
 * StockingType chooses which of them the report shows. The total comes from m.stan_calkowity in
 * Current mode and from sm.stan_calkowity otherwise. The constructor asks ColumnFactory for a
 * Stan_PzW column with the same mode and embeds that column's unaliased text.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportStanCalkowityColumn : ColumnBase
    {
        public StockReportStanCalkowityColumn(TimeStockReport timeStockReport, StockingType stockingType)
        {
            Name = "Stan_Calkowity";

            SetInnerSelect(timeStockReport, stockingType);
        }

        private void SetInnerSelect(TimeStockReport timeStockReport, StockingType stockingType)
        {
            var stanPzw = ColumnFactory.CreateColumn("Stan_PzW", timeStockReport, stockingType);

            string totalStockText =
                timeStockReport == TimeStockReport.Current ? "m.stan_calkowity" : "sm.stan_calkowity";

            // Total shows the total alone, Purchased subtracts the Stan_PzW quantity from it
            // (total 10 and Stan_PzW 3 give 7), and Consignment shows only the Stan_PzW quantity.
            // Any other StockingType value leaves the strings as ColumnBase set them.
            switch (stockingType)
            {
                    // Total needs no AS, because the bare column already carries the name
                    // stan_calkowity.
                    case StockingType.Total:
                    ExtendedSelect = "t.stan_calkowity ";
                    BasicSelect = " " + totalStockText + " ";
                    SelectWithoutAlias = " ( " + totalStockText + " ) ";                                            
                    break;

                    case StockingType.Purchased:
                    ExtendedSelect = "t.stan_calkowity ";
                    BasicSelect = " ( " + totalStockText + " - " + stanPzw.SelectWithoutAlias + " ) AS stan_calkowity ";
                    SelectWithoutAlias = " ( " + totalStockText + " - " + stanPzw.SelectWithoutAlias + " ) ";
                      break;

                    case StockingType.Consignment:
                      ExtendedSelect = "t.stan_calkowity ";
                      BasicSelect = " " + stanPzw.SelectWithoutAlias + " AS stan_calkowity ";
                      SelectWithoutAlias = " " + stanPzw.SelectWithoutAlias + " ";
                    break;

            }            
        }
    }
}
