/*
 * Runs the SQL produced by StockReportFactory's generators on the database and checks the
 * resulting stock rows and sums. CreateBy picks a generator for the time mode;
 * GenerateQueryForReport and GenerateQueryForReportSummary turn a column list plus
 * StockReportFilters into SQL text, and Run executes it with DepotId 931 as its only parameter.
 * Prepare sets up live stock through articles and receipt lines and a separate snapshot in
 * stany_magazynowe, with different numbers in each, so the current-time and beginning-of-day modes
 * can be told apart by their results.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Reports.WarehouseStocks;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;
using Xunit;

namespace MotoDB.Tests.Reports
{
    // Warehouse stock report SQL (StockReportFactory); warehouses 931/932, articles 93001-93009.
    public class StockReportTests
    {
        /// <summary>
        /// Column names as the generators accept them; the beginning-of-day test shows that a
        /// lower-case name is rejected and that mode refuses the Kod_ columns.
        /// </summary>
        static readonly string[] AllColumns = { "Prefiks", "Indeks", "Indeks_2", "Stan_Calkowity", "Stan_Depozytow", "Stan_Wz", "Towar_Kaucjowany", "Wartosc_Kaucji",
            "Cena_Zakupu_Netto_Pln", "Cena_Zbytu_Netto", "Waluta_Zbytu", "Cena_Zbytu_Netto_Pln", "Stawka_Vat", "Jednostka_Miary", "Grupa_Rabatowa", "Id_Grupy_Rabatowej",
            "Dostawca_Wiodacy", "Producent", "Lokalizacja", "Nazwa", "Opis", "Nr_Oryginalu", "Nr_Dostawcy", "Nr_Cyvedor", "Nr_Hbase", "Cena_Bazowa", "Waluta_Ceny_Bazowej",
            "Rotacja", "Stan_Minimalny", "Stan_Maksymalny", "Ilosc_W_Opakowaniu", "Ilosc_Sprzedazna", "Data_Zalozenia", "Data_Pierwszej_Aktualizacji", "Aktywny",
            "Bank_Zastawu", "Taryfa_Celna", "Menedzer_Produktu", "Wyprzedaz", "Waga", "Kod_MP", "Kod_EAN", "Kod_PBR", "Kod_UPC", "Zastepnik", "Stan_PzW",
            "Cena_detal_MP_PLN", "Automatyczne_Wzd" };

        /// <summary>
        /// DepotId is fixed at 931 to match Run's parameter; prefixes are passed as SQL text with
        /// their quotes, and totalFrom -1 lies below every stock level in the fixture.
        /// </summary>
        static StockReportFilters Filters(TimeStockReport time, StockingType stocking = StockingType.Total, GoodsAvailability avail = GoodsAvailability.All,
            string prefixes = "'R3S'", int totalFrom = -1, bool nonZero = false) =>
            new StockReportFilters { DepotId = 931, TimeStockReport = time, StockingType = stocking, GoodsAvailability = avail, Prefixes = prefixes, TotalStockFrom = totalFrom, HasNonZeroStockLevels = nonZero };

        static void Prepare()
        {
            // Deleting first keeps reruns from doubling receipt lines or barcodes, which would
            // change the stock totals and the joined kod_ean text.
            Db.Exec("delete from dokument_mag where dokmag_id in (93001, 93002); delete from pozycja where poz_id in (93001, 93002, 93003)");
            Db.Exec("delete from artykul_kodkreskowy where art_id between 93001 and 93009");
            Db.Article(93001, "R3S", stan: 10, sredniaCena: 2.5m);
            Db.Article(93002, "R3S", stan: 4, aktywny: "N", sredniaCena: 10m);
            // Article 93003 sits in warehouse 932, so it never shows in these warehouse-931
            // reports.
            Db.Article(93003, "R3S", 932, stan: 50);
            // 3 of article 93001 on hand from a consignment receipt (kind '('), 2 from an ordinary one
            Db.Exec("insert into dokument_mag (dokmag_id, rodzaj, nr_magazynu) values (93001, '(', 931), (93002, 'P', 931)");
            Db.Exec("insert into pozycja (poz_id, dokmag_id, art_id, ilosc_na_stanie) values (93001, 93001, 93001, 3), (93002, 93002, 93001, 2)");
            Db.Exec("insert into artykul_kodkreskowy (art_id, kod_kreskowy, typ) values (93001, '590001', 'EAN'), (93001, '590002', 'EAN')");
            // The snapshot differs from live stock (93001 has 7 against 10, 93002 has 0 against
            // 4), so each test shows which source a mode reads.
            Db.Exec("insert into stany_magazynowe (art_id, nr_magazynu, stan_calkowity, stan_pzw, cena_zakupu_netto_pln) values (93001, 931, 7, 1, 3), (93002, 931, 0, 0, 10), (93003, 932, 5, 0, 1)");
        }

        static System.Collections.Generic.List<dynamic> Run(string sql) => Db.Rows(sql, new { DepotId = 931 });

        [Fact]
        public void CurrentTimeReport_AllColumnsRunOnLiveStock()
        {
            Prepare();
            var gen = new StockReportFactory().CreateBy(TimeStockReport.CurrentTime);
            var rows = Run(gen.GenerateQueryForReport(AllColumns, Filters(TimeStockReport.CurrentTime)));
            // Only 93001 and 93002 are in warehouse 931.
            Assert.Equal(2, rows.Count);
            var r = rows.Single(x => x.indeks == "I93001");
            Assert.Equal(10m, (decimal)r.stan_calkowity);
            // Gives the 3 units from the consignment receipt line, not the snapshot's stan_pzw of
            // 1.
            Assert.Equal(3m, (decimal)r.stan_pzw);
            // Both EAN barcodes of 93001 come back in one field, joined by a comma and a space.
            Assert.Equal("590001, 590002", (string)r.kod_ean);

            var sum = Run(gen.GenerateQueryForReportSummary(AllColumns, Filters(TimeStockReport.CurrentTime)));
            // Value is stock times average price over the rows, 10 x 2.5 + 4 x 10 = 65;
            // suma_calkowita is total stock, 10 + 4 = 14.
            Assert.Equal(10 * 2.5m + 4 * 10m, (decimal)sum[0].suma);
            Assert.Equal(14m, (decimal)sum[0].suma_calkowita);
        }

        [Fact]
        public void BeginningOfDayReport_ReadsDaySnapshot_AndRejectsBarcodeColumns()
        {
            Prepare();
            var gen = new StockReportFactory().CreateBy(TimeStockReport.BeginningOfDay);
            var cols = AllColumns.Where(c => !c.StartsWith("Kod_")).ToArray();
            var rows = Run(gen.GenerateQueryForReport(cols, Filters(TimeStockReport.BeginningOfDay)));
            // Snapshot totals 0 and 7 come back instead of the live 4 and 10.
            Assert.Equal(new[] { 0m, 7m }, rows.Select(x => (decimal)x.stan_calkowity).OrderBy(x => x));
            var sum = Run(gen.GenerateQueryForReportSummary(cols, Filters(TimeStockReport.BeginningOfDay, StockingType.Purchased)));
            // Purchased snapshot stock of 93001 is 7 total minus 1 PzW = 6 at purchase price 3,
            // giving 18; 93002 adds 0 x 10.
            Assert.Equal(6 * 3m, (decimal)sum[0].suma);
            // Barcode columns are refused in this mode, and the next line shows a wrongly cased
            // name is refused the same way.
            Assert.Throws<ArgumentException>(() => gen.GenerateQueryForReport(new[] { "Indeks", "Kod_EAN" }, Filters(TimeStockReport.BeginningOfDay)));
            Assert.Throws<ArgumentException>(() => gen.GenerateQueryForReport(new[] { "indeks" }, Filters(TimeStockReport.BeginningOfDay)));
        }

        /// <summary>
        /// Live total 10 of 93001 splits into 3 from the '(' consignment line and 7 purchased;
        /// Active availability drops the inactive 93002, leaving one row.
        /// </summary>
        [Theory]
        [InlineData(StockingType.Purchased, 7)]
        [InlineData(StockingType.Consignment, 3)]
        public void StockingType_SplitsTotalIntoPurchasedAndConsignment(StockingType stocking, int expected)
        {
            Prepare();
            var f = Filters(TimeStockReport.CurrentTime, stocking, GoodsAvailability.Active);
            var rows = Run(new StockReportFactory().CreateBy(TimeStockReport.CurrentTime).GenerateQueryForReport(new[] { "Indeks", "Stan_Calkowity" }, f));
            Assert.Equal((decimal)expected, (decimal)rows.Single().stan_calkowity);
        }

        [Fact]
        public void Filters_AvailabilityMinimumStockAndNonZero()
        {
            Prepare();
            var gen = new StockReportFactory().CreateBy(TimeStockReport.CurrentTime);
            string[] cols = { "Indeks", "Stan_Calkowity", "Stan_PzW" };
            // Only 93002 is inactive; with totalFrom 5 the next check keeps 93001 (10) and drops
            // 93002 (4), and the non-zero check drops 93002, which has no consignment stock.
            Assert.Equal("I93002", (string)Run(gen.GenerateQueryForReport(cols, Filters(TimeStockReport.CurrentTime, avail: GoodsAvailability.NonActive))).Single().indeks);
            // TotalStockFrom is the lower bound of the total stock
            Assert.Equal("I93001", (string)Run(gen.GenerateQueryForReport(cols, Filters(TimeStockReport.CurrentTime, totalFrom: 5))).Single().indeks);
            // non-zero stock with Stan_PzW chosen keeps only lines with consignment stock
            Assert.Equal("I93001", (string)Run(gen.GenerateQueryForReport(cols, Filters(TimeStockReport.CurrentTime, nonZero: true))).Single().indeks);
            // A prefix with no matching articles gives no rows, so the Prefixes text acts as a
            // filter.
            Assert.Empty(Run(gen.GenerateQueryForReport(cols, Filters(TimeStockReport.CurrentTime, prefixes: "'R3X'"))));
        }
    }
}
