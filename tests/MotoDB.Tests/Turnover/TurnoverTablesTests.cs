/*
 * Setup clears the turnover tables for branch 98001, stores one day of turnover lines through
 * ZapiszWartoscTabObrotow and rebuilds the summaries with PodsumujWartoscObotow; every test starts
 * from it. It stores AA9 100, BB9 30 and an RO9 line for contractor 98001, plus AA9 10 with
 * contractor 0, next to a read-only RO9 row of 50 inserted beforehand. The totals in the tests add
 * up from these: 190 for the branch, 180 for the contractor and 110 for AA9. AA9 is managed by
 * user 98001, who is also the contractor's account manager, and the manager filters rely on that.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Storing a day's turnover, the summary tables built from it and the reads over them (branch 98001).</summary>
    public class TurnoverTablesTests
    {
        /// <summary>
        /// Branch, contractor and user share the id 98001.
        /// </summary>
        const int F = 98001, K = 98001, Op = 98001;
        static readonly DateTime Day = new DateTime(2031, 1, 10);

        /// <summary>Contractor 98001 (AA9 100, read-only RO9 50, BB9 30) and one sale without contractor (AA9 10), summed.</summary>
        static SVObroty Setup()
        {
            // Rows are removed for this branch only, so other branches' turnover stays.
            foreach (var t in new[] { "obroty", "obroty_dzien", "obroty_kontrahent", "obroty_prefiks", "obroty_uslugi", "obroty_typ" })
                Exec($"delete from {t} where filia_id = :F", new { F });
            User(Op, "Opiekun T98");
            Contractor(K, "T98A", Op);
            Article(98001, "AA9", manager: Op);
            Article(98002, "BB9", 'U');
            // Read-only row that the stored RO9 line must not overwrite.
            Exec("insert into obroty(kontr_id,prefiks,data,netto,tylkoodczyt,filia_id,nr_magazynu) values (:K,'RO9',:Day,50,'T',:F,1)", new { K, Day, F });
            var sv = new SVObroty();
            // Fields are pipe-separated: prefix first, then quantity, net, gross and margin, then
            // the receipt part. A "P$" prefix marks a generator line with one more field. The RO9
            // values here are not applied over the read-only row.
            Assert.True(sv.ZapiszWartoscTabObrotow(K, F, 1, Day, new[] { "AA9|2|100|123|20|1|40|49.2|8", "RO9|1|1|1|1|0|0|0|0", "P$BB9|3|30|36.9|6|0|1|10|12.3|2|0" }));
            // Contractor 0 is stored with a null kontr_id.
            Assert.True(sv.ZapiszWartoscTabObrotow(0, F, 1, Day, new[] { "AA9|1|10|12.3|1|1|10|12.3|1" }));
            Assert.True(sv.PodsumujWartoscObotow(Day, Day));
            return sv;
        }

        [Fact]
        public void StoringADayKeepsReadOnlyRowsReadsGeneratorLinesAndRebuildsSummaries()
        {
            Setup();
            Assert.Equal(50m, Scalar<decimal>("select netto from obroty where filia_id=:F and prefiks='RO9'", new { F }));
            Assert.Equal(20m, Scalar<decimal>("select marzap from obroty where filia_id=:F and prefiks='AA9' and kontr_id=:K", new { F, K }));
            // generator line: prefix without "P$", receipt part from fields 7-10, litres dropped
            Assert.Equal("1|10.00|12.30|2.00", Scalar<string>("select ilosc_pg::int||'|'||netto_pg||'|'||brutto_pg||'|'||marza_pg from obroty where filia_id=:F and prefiks='BB9'", new { F }));
            Assert.Equal(1, Scalar<int>("select count(*) from obroty where filia_id=:F and kontr_id is null", new { F }));
            // 190 = 100 + 50 + 30 + 10. The contractor's 180 leaves out the 10 without contractor,
            // and AA9's 110 = 100 + 10.
            Assert.Equal(190m, Scalar<decimal>("select sum(netto) from obroty_dzien where filia_id=:F", new { F }));
            Assert.Equal(180m, Scalar<decimal>("select sum(netto) from obroty_kontrahent where filia_id=:F and kontr_id=:K", new { K, F }));
            Assert.Equal(110m, Scalar<decimal>("select netto from obroty_prefiks where filia_id=:F and prefiks='AA9'", new { F }));
        }

        [Fact]
        public void TotalsSplitByReceiptPartContractorKindManagerAndAccountManager()
        {
            var sv = Setup();
            // Gross 172.2 = 123 + 36.9 + 12.3, since the read-only row was inserted without gross;
            // margin 27 = 20 + 6 + 1.
            Assert.Equal(new[] { 190m, 172.2m, 27m, 6m }, sv.ZwrocObroty(Day, Day, F, 1, 0, null, 'W', 'W'));
            // 'P' takes the receipt parts, 40 + 10 + 10 = 60, and 'F' on the next line takes the
            // rest, 190 - 60 = 130.
            Assert.Equal(60m, sv.ZwrocObroty(Day, Day, F, 0, 0, null, 'P', 'W')[0]);
            Assert.Equal(130m, sv.ZwrocObroty(Day, Day, F, 0, 0, null, 'F', 'W')[0]);
            // Contractor kind 'K' drops the sale without contractor, leaving 180; kind 'U' gives
            // 0.
            Assert.Equal(180m, sv.ZwrocObroty(Day, Day, F, 0, 0, null, 'W', 'K')[0]);
            Assert.Equal(0m, sv.ZwrocObroty(Day, Day, F, 0, 0, null, 'W', 'U')[0]);
            // Filtering by account manager keeps the contractor's 180. Filtering by article
            // manager (next line) keeps AA9's 110, and adding kind 'K' leaves only the
            // contractor's AA9 100.
            Assert.Equal(180m, sv.ZwrocObroty(Day, Day, F, 0, 0, Op, 'W', 'W')[0]);
            Assert.Equal(110m, sv.ZwrocObroty(Day, Day, F, 0, Op, null, 'W', 'W')[0]);
            Assert.Equal(100m, sv.ZwrocObroty(Day, Day, F, 0, Op, null, 'W', 'K')[0]);

            // Grouped by month, keyed by the first day of the month.
            var months = sv.ZwrocObroty_new(Day, Day.AddDays(1), F, 0, 0, null, "month", 'W', 'W');
            Assert.Equal(190m, months[new DateTime(2031, 1, 1)][0]);
            // For contractor K and all prefixes there is one row of 180; contractor -1 with AA9
            // (below) gives 110.
            var byDay = sv.ZwrocObroty(K, "", Day, Day, 3, F, 0, 'W');
            Assert.Equal(180m, Nums(Assert.Single(byDay))[0]);
            Assert.Equal(110m, Nums(Assert.Single(sv.ZwrocObroty(-1, "AA9", new DateTime(2031, 1, 1), Day, 2, F, 0, 'W')))[0]);
        }

        [Fact]
        public void ContractorListForTheTurnoverScreen()
        {
            var sv = Setup();
            // Each entry is short name, id and account manager name, pipe-separated; kind 'U'
            // lists none.
            Assert.Equal(new[] { "T98A|98001|Opiekun T98" }, sv.ZwrocKontrahentowObroty(null, Op, 'W'));
            Assert.Empty(sv.ZwrocKontrahentowObroty(null, Op, 'U'));
            Assert.Equal(new[] { "T98A|98001|Opiekun T98" }, sv.ZwrocKontrahentowObrotyNO(null, Day, Day, Op, 'P', 'W'));
        }

        [Fact]
        public void BreakdownByPrefixContractorAndBoth()
        {
            var sv = Setup();
            // Sorted so that AA9 (110) comes before BB9 (30).
            var pref = sv.ZwrocObrotySumaPrefiksy(new[] { "AA9", "BB9" }, Day, Day, F, 0, null, 'W', 'W').OrderBy(x => x).ToArray();
            Assert.Equal(new[] { 110m, 30m }, pref.Select(x => Nums(x)[0]));

            // Contractor 0 collects the sale without contractor.
            var kontr = sv.ZwrocObrotySumaKontrahent(new[] { 0, K }, null, Day, Day, F, 0, 'W', true);
            Assert.Contains(kontr, x => x.StartsWith("0|") && Nums(x)[0] == 10m);
            Assert.Contains(kontr, x => x.StartsWith("98001|") && Nums(x)[0] == 180m && x.EndsWith("|0|0"));

            // Without service margins the contractor's own totals lose its service turnover.
            Exec("insert into obroty_uslugi(kontr_id,prefiks,data,netto,brutto,filia_id,nr_magazynu) values (:K,'BB9',:Day,20,24.6,:F,1)", new { K, Day, F });
            // After adding service turnover of 20 (gross 24.6) on BB9, the false flag gives 160 =
            // 180 - 20 and gross 135.3 = 123 + 36.9 - 24.6.
            var bezUslug = sv.ZwrocObrotySumaKontrahent(new[] { K }, null, Day, Day, F, 0, 'W', false);
            Assert.Equal(new[] { 160m, 135.3m, 6m, 4m, 0m, 0m }, Nums(bezUslug.Last()));

            // Only the AA9 turnover of 100 falls under manager Op.
            Assert.Equal(new[] { "98001|100" }, sv.ZwrocObrotySumaKontrahentPrefiks(new[] { K }, Day, Day, F, 0, Op, 'W').Select(x => x.Split('|')[0] + "|" + D(x.Split('|')[1]).ToString("0")));
            // The row key joins contractor and prefix as 98001_AA9.
            Assert.Equal(100m, Nums(Assert.Single(sv.ZwrocObroty(new[] { K }, new[] { "AA9" }, Day, Day, F, 0, 0, 'W')).Replace("98001_AA9", "k"))[0]);
            // The key holds only the grouping columns.
            Assert.StartsWith("98001|180", Assert.Single(sv.ZwrocObroty(new[] { K }, new string[0], Day, Day, F, 0, 0, 'W')).Replace(".00", ""));

            // Keys start with the prefix and "_". The last field is 1 for BB9, created as kind
            // 'U', and 0 for AA9; grouping 9 (below) gives no rows.
            var okres = sv.ZwrocObrotyKontrahentaPrefiks(Day, Day, new[] { K }, 3, 'W', false);
            Assert.Contains(okres, x => x.StartsWith("BB9_") && x.EndsWith("|1"));
            Assert.Contains(okres, x => x.StartsWith("AA9_") && x.EndsWith("|0"));
            Assert.Empty(sv.ZwrocObrotyKontrahentaPrefiks(Day, Day, new[] { K }, 9, 'W', false));
            // With 'P', AA9 carries the contractor's receipt part of 40.
            var suma = sv.ZwrocObrotyKontrahentaPrefiksOkres(Day, Day, new[] { K }, 'P', false);
            Assert.Contains(suma, x => x.StartsWith("AA9|") && D(x.Split('|')[1]) == 40m && x.EndsWith("|"));
            Assert.Contains(suma, x => x.StartsWith("BB9|") && x.EndsWith("|BB9"));
        }

        [Fact]
        public void TurnoverByDocumentTypeAndAccountManager()
        {
            var sv = Setup();
            // Type turnover is inserted directly: F 100 and G 10 for AA9.
            Exec("insert into obroty_typ(typ,prefiks,data,netto,brutto,marza,ilosc,filia_id,nr_magazynu) values ('F','AA9',:Day,100,123,20,2,:F,1),('G','AA9',:Day,10,12.3,1,1,:F,1)", new { Day, F });
            var typy = sv.ZwrocObrotySumaTyp(Day, Day.AddDays(1), F, 0).OrderBy(x => x).ToArray();
            Assert.Equal(new[] { "F", "G" }, typy.Select(x => x.Split('|')[0]));
            Assert.Equal(100m, Nums(typy[0])[0]);
            // Grouping 2 from 2031-01-01 gives one row dated the first of the month; starting on
            // Day (below) gives none.
            var mies = Assert.Single(sv.ZwrocObrotySumaTyp("F", new DateTime(2031, 1, 1), new DateTime(2031, 2, 1), 2, F, 0));
            Assert.Equal(new DateTime(2031, 1, 1), DateTime.Parse(mies.Split('|')[0]));
            Assert.Empty(sv.ZwrocObrotySumaTyp("F", Day, new DateTime(2031, 2, 1), 2, F, 0));
            // Keys join type and prefix, e.g. G_AA9.
            Assert.Contains(sv.ZwrocObrotySumaTypPrefiks(new[] { "AA9" }, Day, Day.AddDays(1), F, 0), x => x.StartsWith("G_AA9|") && Nums(x)[0] == 10m);
            // The account manager's row sums the contractor's 180.
            Assert.Equal(180m, Nums(Assert.Single(sv.ZwrocObrotySumaOpiekun(Day, Day.AddDays(1)), x => x.StartsWith("Opiekun T98|")))[0]);
        }

        [Fact]
        public void ListsForPdfExport()
        {
            var sv = Setup();
            // The first field holds the contractor details joined by "$", and the amount is the
            // contractor's 180.
            var k = Assert.Single(sv.ZwrocObrotyKontrahentowEksport(Day, Day.AddDays(1), F, 0, 0, null, 'W', 'W'));
            Assert.Equal("T98A$Firma T98A$Miasto$$K$Opiekun T98$NIP98001", k.Split('|')[0]);
            Assert.Equal(180m, Nums(k)[0]);
            // The read-only RO9 row is exported too, in prefix order.
            Assert.Equal(new[] { "AA9", "BB9", "RO9" }, sv.ZwrocObrotyPrefiksowEksport(Day, Day.AddDays(1), F, 0, 0, null, 'W', 'W').Select(x => x.Split('|')[0]));
            // Article manager Op with kind 'K' leaves AA9's 100.
            Assert.Equal(100m, Nums(Assert.Single(sv.ZwrocObrotyPrefiksowEksport(Day, Day.AddDays(1), F, 0, Op, null, 'W', 'K')))[0]);
        }

        [Fact]
        public void TotalOfAPeriodWithoutTurnoverIsZero()
        {
            // Nothing is stored a year before Day, yet one line of zeros comes back rather than
            // none.
            var line = Assert.Single(new SVObroty().ZwrocObroty(new int[0], new string[0], Day.AddYears(-1), Day.AddYears(-1), F, 0, 0, 'W'));
            Assert.Equal(new[] { 0m, 0m, 0m, 0m }, Nums(line));
        }
    }
}
