/*
 * Checks SVObroty's per-article turnover against sale documents written with the Turnover Db
 * helpers. Each result is a '|' line whose first field joins prefix, article id and name with '$'.
 * In the shown cases Nums reads the remaining fields as net, gross, margin and quantity. Documents
 * builds one shared data set, and the other tests write their own rows under separate ids.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Per-article sales turnover computed live from documents (contractor 98004, prefix HA9), and the archived turnover lists.</summary>
    public class ArticleTurnoverTests
    {
        /// <summary>
        /// The same number serves as both branch id and contractor id.
        /// </summary>
        const int F = 98004, K = 98004;
        static readonly DateTime Day = new DateTime(2031, 5, 6);

        /// <summary>
        /// Builds an invoice of 2 x 10, a receipt of 1 x 10 with gross set to 12.30, a correction
        /// of the invoice from 2 to 1, and an invoice of 1 x 100 for a second contractor in the
        /// same fiks group. Purchase price is 6, except 50 on the last line.
        /// </summary>
        static void Documents()
        {
            Vat();
            Contractor(K, "T98P", fiks: "FX98004");
            // Same fiks as K but not the main branch ("N"), so it counts only when the group
            // option is on.
            Contractor(K + 1, "T98Q", fiks: "FX98004", glowna: "N");
            Article(98041, "HA9");
            SaleDoc(98041, 'F', K, Day, F);
            Line(98041, 98041, 98041, 2, 10, zakup: 6);
            SaleDoc(98042, 'G', K, Day, F, przelicz: 'G');
            Exec("update dokument_sp set sposob_przelicz='G' where doksp_id=98042");
            Line(98042, 98042, 98041, 1, 10, zakup: 6);
            Exec("update pozycja set wartosc_brutto = 12.30 where poz_id = 98042");
            SaleDoc(98043, 'K', K, Day, F);
            Line(98043, 98043, 98041, 1, 10, 'K', 2, 10, zakup: 6, koryg: 98041);
            Exec("update pozycja set wartosc_brutto = 12.30 where poz_id = 98043");
            SaleDoc(98044, 'F', K + 1, Day, F);
            Line(98044, 98044, 98041, 1, 100, zakup: 50);
        }

        [Fact]
        public void InvoicesAndReceiptsLessCorrectionsPerArticle()
        {
            Documents();
            var sv = new SVObroty();
            var line = Assert.Single(sv.ZwrocObrotyArtykulPrefiks(Day, Day, new[] { "HA9" }, new[] { K }));
            Assert.Equal("HA9$I98041$Art 98041$", line.Split('|')[0]);
            // Net 20 = 2 x 10 + 1 x 10 - 1 x 10. Gross 24.6 = 20 x 1.23. Margin 8 = 20 - 2 x 6.
            // Quantity 2 = 2 + 1 - 1.
            Assert.Equal(new[] { 20m, 24.6m, 8m, 2m }, Nums(line));
            // the quoted-list form of the prefixes, and all branches of the contractor's fiks group
            var group = Assert.Single(sv.ZwrocObrotyArtykulPrefiks(Day, Day, new[] { "'HA9','ZZ9'" }, new[] { K }, true, false));
            // The second contractor's 1 x 100 at cost 50 raises these to net 120, gross 147.6,
            // margin 58 and quantity 3.
            Assert.Equal(new[] { 120m, 147.6m, 58m, 3m }, Nums(group));
            // A prefix list holding only an empty quoted string matches no article and gives no
            // lines.
            Assert.Empty(sv.ZwrocObrotyArtykulPrefiks(Day, Day, new[] { "''" }, new[] { K }));
        }

        [Fact]
        public void RegenerationReceiptCorrectionLeavesNoMargin()
        {
            Vat();
            Contractor(98045, "T98G");
            Article(98045, "REG");
            SaleDoc(98045, 'G', 98045, Day, F);
            Line(98045, 98045, 98045, 2, 10);
            SaleDoc(98046, 'T', 98045, Day, F);
            Line(98046, 98046, 98045, 1, 10, 'K', 2, 10, koryg: 98045);
            // REG cost equals its net value, so the receipt less its correction has net 10 and no margin
            var line = Assert.Single(new SVObroty().ZwrocObrotyArtykulPrefiks(Day, Day, new[] { "REG" }, new[] { 98045 }));
            // Net 20 - 10 = 10, gross 10 x 1.23 = 12.3, margin 0 and quantity 2 - 1 = 1.
            Assert.Equal(new[] { 10m, 12.3m, 0m, 1m }, Nums(line));
        }

        [Fact]
        public void LinesOfOneArticleAfterCorrections()
        {
            Documents();
            // Nums from index 0 keeps every field, including the first.
            var lines = new SVObroty().ZwrocObrotyArtykulu(Day, 98041, K, F, 1).Select(l => Nums(l, 0)).ToList();
            // the invoice line is replaced by its corrected totals; the receipt stays
            Assert.Equal(2, lines.Count);
            Assert.Contains(lines, l => l.SequenceEqual(new[] { 10m, 1m, 6m }));
        }

        [Fact]
        public void ArchivedYearlyAndMonthlyTurnover()
        {
            Exec("delete from obroty_archiwalne_rok where rok between 1998 and 1999; delete from obroty_archiwalne_miesiac where rok = 1998");
            Exec("insert into obroty_archiwalne_rok values (1998,250,1234567.5,1518518.03,200000,16.2,1034567.5,50000,60000)");
            Exec("insert into obroty_archiwalne_miesiac values (1998,2,20,1000,1230,100,10,900,0,0)");
            var sv = new SVObroty();
            var rok = sv.ZwrocObrotyArchiwalne_Rok().Single(x => x.StartsWith("1998|"));
            // The value 1234567.5 is written with spaces between thousands, so only the first 18
            // characters are compared.
            Assert.Equal("1998|250|1 234 567", rok.Substring(0, 18));
            // Spaces are removed first because the monthly figures are formatted with separators
            // too.
            Assert.StartsWith("1998|2|20|1000", sv.ZwrocObrotyArchiwalne_Miesiac().Single(x => x.StartsWith("1998|")).Replace(" ", ""));
            Assert.Equal(8, sv.ZwrocObrotyArchiwalne_OgolnaSuma().Split('|').Length);
        }

        [Fact]
        public void VariantWithExtraConditionsCountsBranchOneOnly()
        {
            Vat();
            Contractor(K + 2, "T98R");
            Article(98051, "HB9");
            // Kind 'U' makes this article a service.
            Article(98052, "HB9", 'U');
            SaleDoc(98051, 'F', K + 2, Day, 1);
            Line(98051, 98051, 98051, 2, 10, zakup: 6);
            Line(98052, 98051, 98052, 1, 50);
            SaleDoc(98052, 'F', K + 2, Day, 1);
            Line(98053, 98052, 98051, 5, 10, zakup: 6);
            SaleDoc(98053, 'F', K + 2, Day, F);
            Line(98054, 98053, 98051, 7, 10, zakup: 6);
            var lines = new SVObroty().ZwrocObrotyArtykulPrefiks_DodatkoweWarunki(Day, Day, new[] { "HB9" }, new[] { K + 2 }, " and d.numer = 'DOC98051'");
            // the other branch and the document left out by the extra condition do not count; the service is zeroed
            Assert.Contains(lines, l => l.StartsWith("HB9$I98051$") && Nums(l).SequenceEqual(new[] { 20m, 24.6m, 8m, 2m }));
            Assert.Contains(lines, l => l.StartsWith("HB9$I98052$") && Nums(l)[0] == 0m);
        }
    }
}
