/*
 * Exercises the price-shaping services end to end: it builds a small discount-group tree with
 * three articles, previews new prices, records the batch in history, applies it, then changes,
 * reverts and configures single values. Each test seeds its own rows under T9K or T9L prefixes and
 * T96 names and deletes leftovers first, so reruns on the shared database start from the same
 * state. Preview, history and save all take the same FiltersDTO, so the prices asserted in the
 * preview are the ones later written to artykul.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Services;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class PriceShapingApplyTests
    {
        /// <summary>Group "T96A G" (margin 50) with subgroup (margin 20); 96801 in the subgroup, 96802 in the group, 96803 unassigned.</summary>
        static (int g, int s) Tree()
        {
            // Group ids come from returning gr_id and change between runs, so they are handed back
            // to the caller rather than hard-coded.
            Db.Exec("delete from grupa_rabatowa where nazwa_grupy like 'T96A%'; delete from grupa_artykul where article_id between 96801 and 96803");
            int g = Db.Scalar<int>("insert into grupa_rabatowa (nazwa_grupy, domyslny_rabat) values ('T96A G', 50) returning gr_id");
            // The subgroup hangs under the group through rodzic_id.
            int s = Db.Scalar<int>("insert into grupa_rabatowa (nazwa_grupy, domyslny_rabat, rodzic_id) values ('T96A S', 20, :g) returning gr_id", new { g });
            Db.Article(96801, "T9K", "A1", 100m, 10m); Db.Article(96802, "T9K", "A2", 40m, 10m); Db.Article(96803, "T9K", "A3", 10m, 10m);
            // Distinct last, average and FIFO prices for 96801 let the price assertions below tell
            // the columns apart.
            Db.Exec("update magazyn set cena_zakupu_ostatnia = 7, cena_zakupu_srednia = 8, cena_zakupu_fifo = 9 where art_id = 96801");
            var ag = new ArticleGroupSource();
            // 96801 gets group and subgroup, 96802 only the group; 96803 gets no grupa_artykul
            // row, which is what makes it unassigned.
            ag.CreateNew(new GrupaArtykulDTO { ArticleID = 96801, DiscountGroup = g, SubGroup = s });
            ag.CreateNew(new GrupaArtykulDTO { ArticleID = 96802, DiscountGroup = g });
            return (g, s);
        }

        [Fact]
        public void PreviewThenApplyPricesFromTheTreeAndChangeSingleOnes()
        {
            var (g, s) = Tree();
            // Prefix limits the batch to the three test articles; the 1.1 modifier is applied to
            // assigned articles only, since 96803 keeps 10.
            var filters = new FiltersDTO { Prefix = "T9K", PriceModifier = 1.1m };
            var src = new ArticleSource();
            var preview = src.GetArticles(filters).ToDictionary(a => a.Id);
            // Subgroup margin 20 on base 100 times 1.1; group margin 50 on 40 times 1.1; no group keeps the price.
            Assert.Equal(132m, preview[96801].NewPrice);
            // Worked: 100 * 1.2 * 1.1 = 132, because the subgroup's 20 takes precedence over the
            // group's 50; 40 * 1.5 * 1.1 = 66.
            Assert.Equal(66m, preview[96802].NewPrice);
            Assert.Equal(10m, preview[96803].NewPrice);
            Assert.Equal(20m, preview[96801].DefaultMargin);
            Assert.Equal(s, preview[96801].SubGroup);

            // Only the article with no grupa_artykul row is listed as not assigned.
            Assert.Equal(new[] { 96803 }, src.GetNotAssignedArticles(filters).Select(a => a.Id));
            // Filtering by group alone returns 96802 but leaves out 96801, which also carries a
            // subgroup.
            Assert.Equal(new[] { 96802 }, src.GetAssignedArticles($"{{\"DiscountGroup\":{g}}}", new[] { 96801, 96802 }).Select(a => a.Id));
            // Asking with both group and subgroup and warehouse 1 returns 96801's seeded last
            // price 7 and average 8.
            var prices = src.GetArticles(new[] { 96801 }, 1, $"{{\"DiscountGroup\":{g},\"SubGroup\":{s}}}").Single();
            Assert.Equal(7m, prices.SalesPriceLast);
            Assert.Equal(8m, prices.SalesPriceAverage);

            // The batch is recorded before it is applied: assigned articles whose price changes, old and new price.
            Db.Exec("delete from ksztaltowanie_ceny_historia where article_id between 96801 and 96803");
            // Recorded before SaveNewPrices, so old_value still reads the current price 10.
            new HistorySource().SavePricesToHistory(filters, 96001);
            // 96803 has no history row, since it is unassigned and its price does not change;
            // values are stored with four decimals.
            Assert.Equal("96801|10.0000|132.0000,96802|10.0000|66.0000", Db.Scalar<string>(@"select string_agg(article_id || '|' || old_value || '|' || new_value, ',' order by article_id)
                from ksztaltowanie_ceny_historia where article_id between 96801 and 96803"));

            // SaveNewPrices recomputes from the same filters and writes the preview's 132 and 66,
            // leaving 96803 at 10.
            new PriceChangeSource().SaveNewPrices(filters);
            Assert.Equal(132m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96801"));
            Assert.Equal(66m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96802"));
            Assert.Equal(10m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96803"));

            // ChangePrice finds the article by prefiks and indeks, not by id.
            new PriceChangeSource().ChangePrice(new[] { new GenerowanieCenyDTO { prefiks = "T9K", indeks = "A3", podstawowa_cena_zbytu = 12.5m } });
            Assert.Equal(12.5m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96803"));
            // A price the column cannot hold fails the whole batch and is reported as a database error.
            Assert.Throws<SelroTro.MotoDB.KsztaltowanieCeny.Exceptions.DbOperationException>(() => new PriceChangeSource().ChangePrice(new[] {
                new GenerowanieCenyDTO { prefiks = "T9K", indeks = "A3", podstawowa_cena_zbytu = 1m }, new GenerowanieCenyDTO { prefiks = "T9K", indeks = "A2", podstawowa_cena_zbytu = 1e12m } }));
            // 96803 still holds 12.5, so the valid first item of the failed batch was not written
            // either.
            Assert.Equal(12.5m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96803"));
        }

        [Fact]
        public void RecordedChangesAreRevertedAndAnUnknownBatchIsRefused()
        {
            Db.Article(96811, "T9L", "R1", 0, 20m);
            Db.Article(96812, "T9L", "R2", 0, 30m);
            // Both rows share change id T96/1 and their new_value equals each article's current
            // price, so the batch can be reverted per article or as a whole.
            Db.Exec(@"delete from ksztaltowanie_ceny_historia where change_id like 'T96/%';
                      insert into ksztaltowanie_ceny_historia (change_id, article_id, old_value, new_value, prefix, index, date_time) values
                      ('T96/1', 96811, 15, 20, 'T9L', 'R1', now()), ('T96/1', 96812, 25, 30, 'T9L', 'R2', now())");
            var pc = new PriceChangeSource();
            // Reverting by article and change id restores old_value 15 for 96811 only; 96812 stays
            // at 30.
            pc.ReverPriceChange(new Dictionary<int, string> { { 96811, "T96/1" } });
            Assert.Equal(15m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96811"));
            Assert.Equal(30m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96812"));
            // Reverting by change id alone applies the batch's old values, so 96812 goes back from
            // 30 to 25.
            pc.ReverPriceChange(new[] { "T96/1" });
            Assert.Equal(25m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96812"));
            // An unknown change id raises ArgumentNullException rather than doing nothing.
            Assert.Throws<ArgumentNullException>(() => pc.ReverPriceChange(new[] { "T96/NONE" }));
        }

        [Fact]
        public void PriceModifierSettingIsSavedAndRead()
        {
            // The multiplier row is inserted only if absent, so the read below always has a row to
            // find.
            Db.Exec("insert into ksztaltowanie_ceny_ustawienia (parametr_name, parametr_value) select 'multiplier', '1' where not exists (select 1 from ksztaltowanie_ceny_ustawienia where parametr_name = 'multiplier')");
            var st = new SettingsSource();
            // The current modifier is kept and written back in finally, so other tests see the
            // value they had.
            decimal old = st.GetPriceModifier();
            try
            {
                st.SavePriceModifier(1.25m);
                Assert.Equal(1.25m, st.GetPriceModifier());
            }
            finally { st.SavePriceModifier(old); }
        }
    }
}
