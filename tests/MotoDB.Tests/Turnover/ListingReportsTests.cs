/*
 * Checks the listing and stock reports of SVRaport against invoice 98061 and sale document 98062,
 * which ReportTests.Documents builds for branch 98006. Every test starts with Route, which
 * rebuilds those rows through Exec and adds warehouse issue 98063 on route 98006, so each test
 * sees the same data whatever ran before it. The first test checks the payment, header, route and
 * GTU listings; the second checks issues by route and the stock report; the third checks the zone,
 * GTU/MPP article and warehouse summary lists. Assertions filter by number, id or prefix RA9
 * because the shared database can hold other documents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ProfiBiznesRynkowy.Dostawy.Queries.Queries;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Enums;
using Xunit;
using static MotoDB.Tests.Turnover.Db;
using R = MotoDB.Tests.Turnover.ReportTests;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Document listings and stock reports over the documents of branch 98006 (see ReportTests).</summary>
    public class ListingReportsTests
    {
        /// <summary>
        /// Reads column c of every row as text, in row order; a DBNull cell becomes an empty
        /// string.
        /// </summary>
        static List<string> Col(DataTable t, string c) => t.Rows.Cast<DataRow>().Select(r => r[c].ToString()).ToList();

        /// <summary>The invoice's lines were issued on WZ 98063, assigned to route T98.</summary>
        static void Route()
        {
            R.Documents();
            // Each row is deleted before it is inserted, so a rerun does not hit existing keys.
            // Moving only invoice 98061's lines onto WZ 98063 ties that invoice, and not 98062, to
            // route T98; both sale documents get stan_wydrukowania 'O'.
            Exec(@"insert into s_sposob_platnosci(nr_sposobu_platnosci,nazwa) values (1,'Przelew') on conflict (nr_sposobu_platnosci) do nothing;
                   delete from dokument_mag_dostawy where dokmag_id = 98063; delete from dokument_mag where dokmag_id = 98063;
                   delete from s_trasa where tr_id = 98006; insert into s_trasa(tr_id, symbol) values (98006, 'T98');
                   insert into dokument_mag(dokmag_id,rodzaj,status,filia_id,numer,data_wystawienia,kontr_skrot,netto,kurs) values (98063,'W','W',:F,'WZ98063',:Day,'T98S',130,1);
                   insert into dokument_mag_dostawy(dokmag_id, tr_id) values (98063, 98006);
                   update pozycja set dokmag_id = 98063 where doksp_id = 98061;
                   update dokument_sp set stan_wydrukowania = 'O' where doksp_id in (98061, 98062)", new { R.F, R.Day });
        }

        [Fact]
        public void SalesAndPaymentDocumentListings()
        {
            Route();
            var sv = new SVRaport();
            // With contractor R.K only DOC98061 comes back, since 98062 was created without a
            // contractor.
            Assert.Equal(new[] { "DOC98061" }, Col(sv.ZwrocDokumentyPlatnosci(R.Day, R.Day.AddDays(1), R.K, new[] { R.F }, 1), "numer"));
            // Flag 32 on 98062 keeps it out of the listing even with contractor 0. It is set back
            // to 0 right after, so the header report below sees 98062 as Documents left it.
            Exec("update dokument_sp set znacznik = 32 where doksp_id = 98062");
            Assert.Equal(new[] { "DOC98061" }, Col(sv.ZwrocDokumentyPlatnosci(R.Day, R.Day.AddDays(1), 0, new[] { R.F }, 0), "numer"));
            Exec("update dokument_sp set znacznik = 0 where doksp_id = 98062");

            var naglowki = sv.RaportNaglowkiDokumentowSprzedazy(R.Day, R.Day, 0, new List<string> { "RA9" }, true, "---", "", 0);
            // With the "---" filter and true, both sale documents are listed. The list is narrowed
            // to DOC9806 numbers and sorted, since other documents of the day may be present.
            Assert.Equal(new[] { "DOC98061", "DOC98062" }, Col(naglowki, "numer").Where(n => n.StartsWith("DOC9806")).OrderBy(n => n));
            // The "-U-" filter keeps only DOC98061, and "K--" on the next line keeps neither.
            Assert.Equal(new[] { "DOC98061" }, Col(sv.RaportNaglowkiDokumentowSprzedazy(R.Day, R.Day, 0, new List<string> { "RA9" }, false, "-U-", "", 0), "numer").Where(n => n.StartsWith("DOC9806")));
            Assert.Empty(Col(sv.RaportNaglowkiDokumentowSprzedazy(R.Day, R.Day, 0, new List<string> { "RA9" }, false, "K--", "", 0), "numer").Where(n => n.StartsWith("DOC9806")));

            var trasy = sv.RaportDokumentyWgTras(R.Day, R.Day, new[] { R.F }, 98006, 0, false, false);
            // Exactly one row comes back, because only 98061's lines sit on the WZ linked to route
            // 98006.
            Assert.Equal("DOC98061|T98", string.Join(";", trasy.Rows.Cast<DataRow>().Select(r => r["numer"] + "|" + r["symbol"])));

            // Replaces the GTU rows of document 98061 with one GTU_07 code of kind 'F'.
            Exec("delete from gtu_dokument where dok_id = 98061; insert into gtu_dokument values (98061, 'F', 'GTU_07')");
            var gtu = sv.RaportKodyGTUNaDokumentach(R.Day, R.Day, 'F').Rows.Cast<DataRow>().Where(r => (string)r["numer"] == "DOC98061").ToList();
            // Three rows come back for DOC98061, matching its three lines, and each carries the
            // one document code.
            Assert.Equal(3, gtu.Count);
            Assert.All(gtu, r => Assert.Equal("GTU_07", r["kod"]));
        }

        [Fact]
        public void StockReportAndGoodsIssuesByRoute()
        {
            Route();
            var sv = new SVRaport();
            // Reads back WZ 98063 with the route symbol, number, contractor short name and net
            // value 130 that Route inserted.
            var wz = sv.ZwrocDokumentyWzWgTras(new DocumentsWzByRoutesQuery { DateFrom = R.Day, DateTo = R.Day, RouteIds = new[] { 98006 } });
            var doc = Assert.Single(wz);
            Assert.Equal(("T98", "WZ98063", "T98S", 130m), (doc.RouteSymbol, doc.Number, doc.ContractorShortName, doc.NetWorth));
            // A different BranchId filters the document out, while leaving RouteIds unset still
            // includes it among other documents.
            Assert.Empty(sv.ZwrocDokumentyWzWgTras(new DocumentsWzByRoutesQuery { DateFrom = R.Day, DateTo = R.Day, RouteIds = new[] { 98006 }, BranchId = R.F + 1 }));
            Assert.Contains(sv.ZwrocDokumentyWzWgTras(new DocumentsWzByRoutesQuery { DateFrom = R.Day, DateTo = R.Day }), d => d.DocumentId == 98063);

            // Only 98061 gets stock 4; 98062 keeps the magazyn row inserted without a stock level,
            // so the non-zero stock filter drops it. Prefixes takes a quoted list ('RA9').
            Exec("update magazyn set stan_calkowity = 4 where art_id = 98061 and nr_magazynu = 1");
            var stock = sv.GenerateStockReport(new DepotStockReportQuery { DepotId = 1, Prefixes = "'RA9'", SelectedColumns = new[] { "Prefiks", "Indeks" }, HasNonZeroStockLevels = true });
            Assert.Contains(stock, l => l.Contains("I98061"));
            Assert.DoesNotContain(stock, l => l.Contains("I98062"));
        }

        [Fact]
        public void StockLocationAndArticleLists()
        {
            Route();
            var sv = new SVRaport();
            // All three RA9 articles go into zone S98, but only 98061 has stock (4) and a location
            // (R1). It is also made active with GTU code GTU_98 and the MPP flag.
            Exec(@"update magazyn set stan_calkowity = 4, strefa = 'S98', lokalizacja_strefa = 'R1' where art_id = 98061 and nr_magazynu = 1;
                   update magazyn set stan_calkowity = 0, strefa = 'S98' where art_id in (98062, 98063) and nr_magazynu = 1;
                   update artykul set aktywny = 'T', kod_gtu = 'GTU_98', mpp = 'T', znacznik_gtu = 'N' where art_id = 98061");
            // With both flags true and zone S98, only the stocked article is returned; with the
            // second flag false and no zones (next line), all three RA9 articles are.
            Assert.Equal(new[] { "I98061" }, Col(sv.RaportStrefyRegalyMagazyn("RA9", true, true, new[] { "S98" }), "indeks"));
            Assert.Equal(3, sv.RaportStrefyRegalyMagazyn("RA9", true, false, new string[0]).Rows.Count);
            // Filtering by the code GTU_98 returns only 98061, the article given that code above.
            Assert.Equal(new[] { "I98061" }, Col(sv.GetGtuMppArticles(ArticleGtuMppFilter.None, new List<SelroTro.MotoCls.GTUKod> { new SelroTro.MotoCls.GTUKod { kod = "GTU_98" } }, true, true, true), "indeks"));
            Assert.Contains("I98061", Col(sv.GetGtuMppArticles(ArticleGtuMppFilter.MppOnly, new List<SelroTro.MotoCls.GTUKod>(), true, false, false), "indeks"));
            // The summary for prefix RA9 in warehouse 1 yields a single row.
            var pods = sv.RaportMagazynPodsumowanie("RA9", 1, true);
            Assert.Single(pods.Rows.Cast<DataRow>());
        }
    }
}
