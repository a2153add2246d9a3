/*
 * Builds the CenaZbytuPln column. In Current mode the outer level assembles it from three raw
 * inner values; in other modes it reads the stored cena_zbytu_netto_pln.
 */
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReporCenaZbytuNettoPlnColumn : ColumnBase
    {
        public StockReporCenaZbytuNettoPlnColumn(TimeStockReport timeStockReport)
        {
            // In Current mode the outer value is one text, CenaZbytuPln^price^currency
            // number^prefix, built with || from the names BasicSelect gives; if any part is NULL,
            // the whole text is NULL.
            ExtendedSelect = timeStockReport == TimeStockReport.Current
                                 ? "'CenaZbytuPln^'||t.podstawowa_cena_zbytu ||'^'|| t.nr_waluty_zbytu ||'^'|| prefiksCenyZbytu CenaZbytuPln"
                                 : "t.cena_zbytu_netto_pln CenaZbytuPln";
              
            BasicSelect = timeStockReport == TimeStockReport.Current
                              ? "a.podstawowa_cena_zbytu,a.nr_waluty_zbytu,a.prefiks prefiksCenyZbytu"
                              : "cena_zbytu_netto_pln";
        }
    }
}
