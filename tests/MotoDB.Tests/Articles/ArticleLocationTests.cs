/*
 * Tests the article location methods of SVArtykul on warehouse 1 and on temporary warehouses. The
 * first test sets and reads locations, checks that a terminal-operated warehouse refuses them, and
 * checks stock per warehouse. The second builds one location holding a default and a non-default
 * article row, then drives the reset and remove methods in sequence and checks that default rows
 * survive every step except the explicit single-article removal.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Models;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class ArticleLocationTests
    {
        [Fact]
        public void LocationsAreSetAndReadAndRefusedForTerminalWarehouses()
        {
            Db.Article(96401, "T9F", "L1");
            Db.Article(96402, "T9F", "L2");
            var sv = new SVArtykul();
            // Sets the same location name for both articles in warehouse 1, which is then read
            // back for each.
            sv.UstawLokalizacjeArtykulow("A-01", 1, new[] { 96401, 96402 });
            var read = sv.ZwrocLokalizacjeArtykulow(new[] { 96401, 96402 }, 1);
            Assert.Equal(2, read.Length);
            Assert.All(read, l => Assert.Equal("A-01", l.Location));
            // An empty id list gives an empty result.
            Assert.Empty(sv.ZwrocLokalizacjeArtykulow(new int[0], 1));

            // Warehouse 96490 is served by terminals and 96491 is not. The stock row puts 5 in
            // total and 2 on issue documents into 96491.
            Db.Exec(@"delete from s_magazyn where nr_magazynu in (96490, 96491); insert into s_magazyn (nr_magazynu, nazwa, obsluga_terminali) values (96490, 'T96 terminal', 'T'), (96491, 'T96', 'N');
                      insert into magazyn (art_id, nr_magazynu, stan_calkowity, stan_wz) values (96401, 96491, 5, 2)");
            try
            {
                // Setting a location in a terminal warehouse throws NotSupportedException and
                // leaves nothing to read back.
                Assert.Throws<NotSupportedException>(() => sv.UstawLokalizacjeArtykulow("B", 96490, new[] { 96401 }));
                Assert.Empty(sv.ZwrocLokalizacjeArtykulow(new[] { 96401 }, 96490));
                var stock = sv.ReturnStockStatusForItem(new System.Collections.Generic.List<int> { 96401 }).Single();
                // The stock reported is 5 − 2 = 3, listed under the non-terminal warehouse's name.
                Assert.Equal(3m, stock.Stock);
                Assert.Equal("T96", stock.WarehouseName);
            }
            finally { Db.Exec("delete from s_magazyn where nr_magazynu in (96490, 96491)"); }
        }

        [Fact]
        public void LocationRowsAreZeroedAndRemovedKeepingDefaultOnes()
        {
            Db.Article(96411, "T9F", "L11");
            Db.Article(96412, "T9F", "L12");
            int m1 = Db.Scalar<int>("select mag_id from magazyn where art_id = 96411"), m2 = Db.Scalar<int>("select mag_id from magazyn where art_id = 96412");
            Db.Exec("delete from mag_lokalizacja where lokalizacja_id = 96410; delete from s_lokalizacja where lokalizacja_id = 96410");
            Db.Exec("insert into s_lokalizacja (lokalizacja_id, nr_magazynu, nazwa) values (96410, 1, 'T96LOC')");
            // One location holds 96411 as its default row, with 4 pieces, and 96412 as a
            // non-default row, with 2.
            Db.Exec("insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna) values (96410, :m1, 96411, 4, 'T'), (96410, :m2, 96412, 2, 'N')", new { m1, m2 });
            var sv = new SVArtykul();

            var arts = sv.GetArticlesForLocationAndWareHouse(96410);
            Assert.Equal(new[] { 96411, 96412 }, arts.Select(a => a.ArtID).OrderBy(i => i));
            Assert.True(arts.Single(a => a.ArtID == 96411).Domyslna);
            // CheckIfLocationIsDefault returns the non-default article rows, here only 96412.
            Assert.Equal(new[] { 96412 }, sv.CheckIfLocationIsDefault(96410).Select(a => a.ArtID));

            // The reset zeroes only the non-default row: 96411 keeps 4 and 96412 drops to 0.
            Assert.True(sv.ResetTotalState(96410, 1, false));
            Assert.Equal(4m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where lokalizacja_id = 96410 and art_id = 96411"));
            Assert.Equal(0m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where lokalizacja_id = 96410 and art_id = 96412"));
            // Removing zeroed rows deletes 96412 and keeps the default 96411.
            Assert.True(sv.RemoveArticlesWithZeroLocation(96410, 1, false));
            Assert.Equal(new[] { 96411 }, Db.Scalar<int[]>("select array_agg(art_id) from mag_lokalizacja where lokalizacja_id = 96410"));
            // 96412 is put back with zero stock so RemoveArticlesFromLocation has a non-default
            // row to remove. Afterwards the default row is still there.
            Db.Exec("insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna) values (96410, :m2, 96412, 0, 'N')", new { m2 });
            Assert.True(sv.RemoveArticlesFromLocation(96410, 1, true));
            Assert.Equal(new[] { 96411 }, Db.Scalar<int[]>("select array_agg(art_id) from mag_lokalizacja where lokalizacja_id = 96410"));
            Assert.Null(sv.RemoveAllArticlesWithZeroLication(new System.Collections.Generic.List<int> { 96410 }, 1));
            // Removing one article by ArtID and MagID deletes the default row too, which leaves
            // the location empty.
            Assert.True(sv.RemoveArticleFromLocalisation(new Article { ArtID = 96411, MagID = m1 }, 96410, 1));
            Assert.Equal(0, Db.Scalar<long>("select count(*) from mag_lokalizacja where lokalizacja_id = 96410"));
        }
    }
}
