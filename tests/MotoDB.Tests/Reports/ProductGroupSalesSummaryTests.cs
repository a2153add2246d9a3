/*
 * Runs the product-group sales summary end to end on the database and compares its formatted lines
 * for each grouping and fiks setting. Summary wires the parts in the report's order: the
 * repository turns the constraints into generator params, TurnoverGenerator.Generate runs on that
 * params object for the date period, and the summary generator then builds and formats lines from
 * the same object. Normal swaps ';' for '|' and rewrites every field that parses as a number in
 * the current culture, so 12.30 becomes "12.3" and 93401 stays "93401", while text such as "R3PA"
 * or "Opiekun P3" is kept unchanged.
 */
using System.Globalization;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.GeneratorObrotow;
using SelroTro.MotoDB.GeneratorObrotow.Calculators;
using SelroTro.MotoDB.GeneratorObrotow.Services;
using SelroTro.MotoDB.Reports.ProductGroupSales;
using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums;
using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Params;
using SelroTro.MotoDB.Sprzedaz;
using SelroTro.Ogolne.DataTypes;
using Xunit;

namespace MotoDB.Tests.Reports
{
    public partial class ProductGroupSalesTests
    {
        // The summary as SVRaport.ProductGroupsSalesReport builds it: repository, turnover generator, summary.
        static string[] Summary(ProductGroupsSalesReportGrouping grouping, bool byFiks = false)
        {
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                var q = Constraints(grouping: grouping);
                var p = new ProductGroupsSalesReportRepository(new ProductGroupsSalesReportRepositoryQueryPartsFormatter(), c).GetTurnoverGeneratorParams(q);
                // The result of Generate is not kept; the summary below reads p after this call,
                // so the call has to come before gen.Generate.
                new TurnoverGenerator(new TurnoverCalculatorFactory(new MarginCalculator(), new PurchaseWorthCalculator(new PurchasePriceRepository(c)))).Generate(new DatePeriod(q.FromDate, q.ToDate), p);
                var gen = new ProductGroupsSalesReportSummaryGenerator(new ProductGroupsSalesReportSummaryGeneratorParams { GroupingType = grouping, IsSummaryByFiksNumber = byFiks }, new ContractorRepository(c));
                return gen.FormatSummary(gen.Generate(p, false));
            }
        }

        // "key;v1|v2|..." with the numbers read back as decimals (text fields stay as they are)
        static string Normal(string line) => string.Join("|", line.Replace(";", "|").Split('|')
            .Select(v => decimal.TryParse(v, NumberStyles.Number, CultureInfo.CurrentCulture, out var d) ? d.ToString("0.##########", CultureInfo.InvariantCulture) : v));

        [Fact]
        public void Summary_ByContractorPrefixOrBoth_NetsSalesAgainstCorrections()
        {
            Prepare();
            // R3PB nets to zero in every numeric column while R3PA keeps its values; the lines are
            // sorted because output order is not what is being tested.
            Assert.Equal(new[] { "R3PA|93401|10|12.3|4|111|Opiekun P3|1", "R3PB|93401|0|0|0|222||0" }, Summary(ProductGroupsSalesReportGrouping.ByContractor).Select(Normal).OrderBy(x => x));
            // by fiks: both contractors in one line under the main-branch abbreviation; NIP and agent of the last line read
            Assert.Equal(new[] { "R3PA|93401|10|12.3|4|222||1" }, Summary(ProductGroupsSalesReportGrouping.ByContractor, true).Select(Normal));
            // ByPrefix drops the contractor fields and gives one line for prefix and article; its
            // numbers match R3PA's because R3PB contributes zero.
            Assert.Equal(new[] { "R3P|I93031|ART 93031|10|12.3|4|1" }, Summary(ProductGroupsSalesReportGrouping.ByPrefix).Select(Normal));
            // ByBoth puts each contractor's key in front of the prefix and article fields, giving
            // one line per contractor.
            Assert.Equal(new[] { "R3PA|93401|R3P|I93031|ART 93031|10|12.3|4|1", "R3PB|93401|R3P|I93031|ART 93031|0|0|0|0" }, Summary(ProductGroupsSalesReportGrouping.ByBoth).Select(Normal).OrderBy(x => x));
        }

        [Fact]
        public void Summary_ByBothAndFiks_KeepsContractorsWithoutFiksApart()
        {
            Prepare();
            // With fiks cleared the key field that read 93401 becomes empty, and the two
            // contractors stay on separate lines instead of merging as they do in the fiks run
            // above.
            Db.Exec("update kontrahent set fiks = null where kontr_id in (93401, 93402)");
            Assert.Equal(new[] { "R3PA||R3P|I93031|ART 93031|10|12.3|4|1", "R3PB||R3P|I93031|ART 93031|0|0|0|0" }, Summary(ProductGroupsSalesReportGrouping.ByBoth, true).Select(Normal).OrderBy(x => x));
        }
    }
}
