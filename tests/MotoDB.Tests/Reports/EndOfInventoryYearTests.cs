/*
 * Tests EndOfInventoryYearDataGenerator for the weighted-average and goods-receipt price reports.
 * Run requests all columns and keeps only rows of prefix R3E. Prepare leaves the article's magazyn
 * stock at 0. The stock in both reports therefore comes from the receipt lines: 3 and 2 pieces on
 * stock, plus 1 piece on a delivery note that is tied to the first receipt line through
 * pozycja_zrodlo.
 */
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.ExceptionHandler;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models;
using SelroTro.MotoDB.Reports.EnedOfInvetoryYear;
using Xunit;

namespace MotoDB.Tests.Reports
{
    // End-of-stocktaking-year valuation; warehouse 933, article 93041 (prefix R3E), warehouse documents/lines 93501-93503.
    public class EndOfInventoryYearTests
    {
        /// <summary>
        /// All nine columns are requested, so every checked field is filled.
        /// </summary>
        static readonly List<Columns> AllColumns = new List<Columns> { Columns.Prefiks, Columns.Indeks, Columns.Stan_calkowity, Columns.Cena_netto, Columns.Wartośc_netto,
            Columns.Jednostka_miary, Columns.Dostawca_kontrahent, Columns.Numer_Pz, Columns.Stawka_VAT };

        static void Prepare()
        {
            Db.Dictionaries();
            // Unit 93 "szt" is what JednostkaMiary is checked against.
            Db.Exec("delete from s_jednostka_miary where nr_jednostki_miary = 93; insert into s_jednostka_miary (nr_jednostki_miary, oznaczenie) values (93, 'szt')");
            Db.Article(93041, "R3E", 933, sredniaCena: 4.5m);
            Db.Exec("update artykul set nr_jednostki_miary = 93 where art_id = 93041");
            // One receipt (P, PZ/E1, supplier DOSTE) and one delivery note (V, WZ/E2), both in
            // warehouse 933 and branch 931.
            Db.Exec("delete from dokument_mag where dokmag_id in (93501, 93502); insert into dokument_mag (dokmag_id, rodzaj, status, nr_magazynu, filia_id, numer, kontr_skrot, kurs) values " +
                    "(93501, 'P', 'W', 933, 931, 'PZ/E1', 'DOSTE', 1), (93502, 'V', 'W', 933, 931, 'WZ/E2', null, 1)");
            // The receipt lines are 5 bought with 3 on stock at 4, and 2 bought with 2 on stock at
            // 5. The delivery-note line has 0 on stock.
            Db.Exec("delete from pozycja where poz_id between 93501 and 93503; insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, cena, nr_magazynu_poz) values " +
                    "(93501, 93501, 93041, 5, 3, 4, 933), (93502, 93501, 93041, 2, 2, 5, 933), (93503, 93502, 93041, 1, 0, 4, 933)");
            // one piece of the first receipt line is on a delivery note without a sales document: it still counts as stock
            Db.Exec("delete from pozycja_zrodlo where poz_id = 93503; insert into pozycja_zrodlo (poz_id, pz_id, ilosc) values (93503, 93501, 1)");
        }

        /// <summary>
        /// The defaults are warehouse 933 and branch 931.
        /// </summary>
        static List<SelroTro.Raporty.Models.KoniecRokuRemanentowego> Run(ReportType type, int warehouse = 933, int branch = 931) =>
            new EndOfInventoryYearDataGenerator(new InputEOIYReportData { RepType = type, Columns = AllColumns, WarehouseId = warehouse, BranchId = branch })
                .GetDataForReport().Data.Where(r => r.Prefix == "R3E").ToList();

        [Fact]
        public void AveragePrice_SumsStockOfTheArticleAtItsAveragePrice()
        {
            Prepare();
            var r = Run(ReportType.Ceny_srednie_wazone).Single();
            // Stock 3 + 2 + 1 = 6 at average price 4.5 gives 27.
            Assert.Equal(("I93041", 6m, 4.5m, 27m, "szt"), (r.Index, r.StanCalkowity, r.CenaNetto, r.WartoscNetto, r.JednostkaMiary));
            // With -1 for warehouse and branch the article still appears once.
            Assert.Single(Run(ReportType.Ceny_srednie_wazone, -1, -1));
            // Warehouse 934 gives no row for this article.
            Assert.Empty(Run(ReportType.Ceny_srednie_wazone, 934));
        }

        [Fact]
        public void PzPrice_GivesOneRowPerGoodsReceiptLine()
        {
            Prepare();
            var rows = Run(ReportType.Ceny_wedlug_pz).OrderBy(r => r.CenaNetto).ToList();
            Assert.Equal(new[] { (4m, 4m, "PZ/E1", "DOSTE"), (2m, 5m, "PZ/E1", "DOSTE") }, rows.Select(r => (r.StanCalkowity, r.CenaNetto, r.NumerPz, r.DostawcaKontrahent)));
            // VAT rate 93 is shown as "23.00".
            Assert.Equal("23.00", rows[0].StawkaVAT);
            // Branch 932 gives no row.
            Assert.Empty(Run(ReportType.Ceny_wedlug_pz, branch: 932));
        }

        [Fact]
        public void UnknownReportType_IsRejected()
        {
            // The constructor itself throws ReportException for type 9; GetDataForReport is never
            // reached.
            Assert.Throws<ReportException>(() => new EndOfInventoryYearDataGenerator(new InputEOIYReportData { RepType = (ReportType)9, Columns = AllColumns }));
        }
    }
}
