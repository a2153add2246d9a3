/*
 * Runs the depot stock report end to end against the database. It seeds two articles of prefix
 * "W6D" in warehouse 967, builds the query handler over a repository on one open connection, and
 * runs the same query object twice: once without a summary and once with one.
 */
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Reports.WarehouseStocks;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Depot stock report: warehouse 967, prefix "W6D", articles 96081..96082.
    public class DepotStockReportTests
    {
        [Fact]
        public void Handle_ReturnsDividerJoinedRowsAndSummaryLines()
        {
            // One article with 5 on stock and one with 0; only the stocked one should survive the
            // non-zero filter.
            Db.Article(96081, 967, 5, "W6D");
            Db.Article(96082, 967, 0, "W6D");
            Db.Exec("update magazyn set cena_zakupu_srednia = 2 where art_id between 96081 and 96082");
            // Prefixes is given as a quoted SQL literal. SelectedColumns fixes the order of the
            // pipe-joined fields, so the stocked article comes out as "W6D|I96081|5".
            var query = new DepotStockReportQuery
            {
                DepotId = 967, Prefixes = "'W6D'", TotalStockFrom = -1, HasNonZeroStockLevels = true,
                SelectedColumns = new[] { "Prefiks", "Indeks", "Stan_Calkowity" },
                GoodsAvailability = GoodsAvailability.All, TimeStockReport = TimeStockReport.CurrentTime, StockingType = default(StockingType)
            };
            using (var c = SVDBManager.OpenConnection())
            {
                // The repository works on the same connection the test opened, so both runs share
                // it.
                var handler = new DepotStockReportQueryHandler(new DepotStockReportRepository(c, new StockReportFactory()));
                var rows = handler.Handle(query);
                var row = Assert.Single(rows);   // zero stock left out
                Assert.Contains("W6D|I96081|5", row);

                // The same query object is changed and run again; the summary run must return four
                // lines, with the second one starting "Podsumowanie|".
                query.HasSummary = true;
                var withSummary = handler.Handle(query);
                Assert.Equal(4, withSummary.Length);
                Assert.StartsWith("Podsumowanie|", withSummary[1]);
                // Equal separator counts mean the summary line has as many fields as a data row.
                Assert.Equal(withSummary[0].Count(ch => ch == '|'), withSummary[1].Count(ch => ch == '|'));
            }
        }
    }
}
