/*
 * Checks that the synchronization handlers copy rows from the older discount tables
 * (grupa_rabatowa, rabat_profil, bezpiecznik_brak, migr_grupy_rabat) into the *_ksztaltowanieceny
 * tables, slowniki_grupy_rabatowe and grupa_artykul. The first test runs the steps in order:
 * margin-guard rows, then dictionary units, then profile values, then one article's group and
 * price interval. The profile step is handed the dictionary handler that the step before it
 * filled. The second test rebuilds grupa_artykul for all articles and checks both interval bounds
 * and the skipping of inactive articles. Both tests remove their generated rows in finally blocks.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Synchronization;
using SelroTro.MotoDB.Slowniki.GrupyRabatowe;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class DiscountMigrationTests
    {
        [Fact]
        public void StandardDiscountsAreCopiedIntoThePriceShapingTables()
        {
            var conn = new SimpleConnectionHandler();
            // Removes leftovers from earlier runs. Intervals are found by the Tag key inside their
            // jsonb data because their ids are generated.
            Db.Exec(@"delete from grupa_rabatowa where nazwa_grupy like 'T96Y%'; delete from rabat_profil where nr_profilu = 96951;
                      delete from bezpiecznik_brak where kontr_id = 96950; delete from bezpiecznik_brak_ksztaltowanieceny where kontr_id = 96950;
                      delete from rabat_profil_ksztaltowanieceny where nr_profilu = 96951; delete from migr_grupy_rabat where nr_grupy_rabatowej = 96952;
                      delete from przedzial_cenowy where data->>'Tag' = 'T96Y'");
            // gr_id is generated, so g differs on every run and every later lookup is keyed on it.
            int g = Db.Scalar<int>("insert into grupa_rabatowa (nazwa_grupy, domyslny_rabat) values ('T96Y G', 10) returning gr_id");
            // Seeds the old-style rows: profile 96951 gives 4.5 on g, customer 96950 has g exempt
            // from margin control, and old group 96952 maps to g.
            Db.Exec(@"insert into rabat_profil (nr_profilu, nr_grupy_rabatowej, wartosc) values (96951, :g, 4.5);
                      insert into bezpiecznik_brak (kontr_id, nr_grupy_rabatowej) values (96950, :g);
                      insert into migr_grupy_rabat (nr_grupy_rabatowej, nr_grupy_rabatowej_ks) values (96952, :g)", new { g });
            // Creates an interval for g from 20.5 to 50. The key spellings DiscoutGroup and
            // PriceTO are used as they stand.
            int pi = Db.Scalar<int>("insert into przedzial_cenowy (data) values (:d) returning przedzial_cenowy_id",
                new { d = $"{{\"DiscoutGroup\":{g},\"SubGroup\":0,\"Rotation\":0,\"PriceFrom\":20.5,\"PriceTO\":50,\"DefaultValue\":0,\"Tag\":\"T96Y\"}}" });
            try
            {
                new MinMarginControllHandlerSource(conn).Synchronize();
                // The guard row now holds the group as jsonb, so the id is read back with ->> and
                // cast to int.
                Assert.Equal(g, Db.Scalar<int>("select (nr_grupy_rabatowej->>'DiscoutGroupId')::int from bezpiecznik_brak_ksztaltowanieceny where kontr_id = 96950"));

                var dict = new DictionaryDiscoutGroupHandler(conn);
                new DictionarySynchronizationDBHanlder(dict, conn, new DictionaryDiscoutGroupSource(conn)).Synchronize();
                var units = dict.GetAll().Where(u => u.Position.DiscoutGroupId == g).ToList();
                // Synchronization yields two dictionary units for g, and each carries profile
                // 96951's value 4.5 from rabat_profil.
                Assert.Equal(2, units.Count);
                Assert.All(units, u => Assert.Equal(4.5f, u.PositionValues.Single(v => v.ProfileId == 96951).Value));
                Assert.True(new DictionaryDiscoutGroupSource(conn).IsSynchronized());

                new DiscoutProfileSynchronization(conn, dict).Synchronize();
                // One 4.5 row per unit, matching the two units above.
                Assert.Equal(new[] { 4.5m, 4.5m }, Db.Scalar<decimal[]>("select array_agg(wartosc) from rabat_profil_ksztaltowanieceny where nr_profilu = 96951"));

                // An article of the old group 96952 is put into the new group, and a base price equal to PriceFrom falls into the interval.
                Db.Article(96951, "T9N", "M1", 20.5m);
                Db.Exec("delete from grupa_artykul where article_id = 96951; update artykul set nr_grupy_rabatowej = 96952, art_id_org = 96951 where art_id = 96951");
                Assert.True(new SynchronizeArticleGroup(conn).SynchronizeArticleGroupProcess(new[] { 96951 }));
                // 20.5 equals PriceFrom, so the lower bound is inclusive. grupa_artykul holds the
                // new group g, not the old 96952.
                Assert.Equal($"{g}|{pi}", Db.Scalar<string>("select (data->>'DiscountGroup') || '|' || (data->>'PriceIntervals') from grupa_artykul where article_id = 96951"));
            }
            finally
            {
                // slgr_id->>'DiscoutGroupId' yields text, so g is passed as a string.
                Db.Exec(@"delete from slowniki_grupy_rabatowe where slgr_id->>'DiscoutGroupId' = :g; delete from rabat_profil_ksztaltowanieceny where nr_profilu = 96951;
                          delete from bezpiecznik_brak_ksztaltowanieceny where kontr_id = 96950; delete from przedzial_cenowy where przedzial_cenowy_id = :pi", new { g = g.ToString(), pi });
            }
        }
        [Fact]
        public void FullRebuildPutsEveryActiveArticleIntoItsGroupAndInterval()
        {
            var conn = new SimpleConnectionHandler();
            Db.Exec("delete from grupa_rabatowa where nazwa_grupy = 'T96W G'; delete from przedzial_cenowy where data->>'Tag' = 'T96W'");
            int g = Db.Scalar<int>("insert into grupa_rabatowa (nazwa_grupy, domyslny_rabat) values ('T96W G', 10) returning gr_id");
            // The interval for g runs from 0 to 10.
            int pi = Db.Scalar<int>("insert into przedzial_cenowy (data) values (:d) returning przedzial_cenowy_id",
                new { d = $"{{\"DiscoutGroup\":{g},\"SubGroup\":0,\"Rotation\":0,\"PriceFrom\":0,\"PriceTO\":10,\"DefaultValue\":0,\"Tag\":\"T96W\"}}" });
            try
            {
                // 9.99 lies inside the interval and 10 sits on PriceTO. 5 would be inside, but
                // that article is made inactive below.
                Db.Article(96961, "T9W", "F1", 9.99m); Db.Article(96962, "T9W", "F2", 10m); Db.Article(96963, "T9W", "F3", 5m);
                Db.Exec("update artykul set nr_grupy_rabatowej = :g where art_id in (96961, 96962, 96963); update artykul set aktywny = 'N' where art_id = 96963", new { g });
                // Called without an id list, the method processes all articles.
                Assert.True(new SynchronizeArticleGroup(conn).SynchronizeArticleGroupProcess());
                // 96962 gets interval 0, so a price equal to PriceTO falls outside the interval.
                // The inactive 96963 gets no grupa_artykul row at all.
                Assert.Equal($"96961|{g}|{pi},96962|{g}|0", Db.Scalar<string>(@"select string_agg(article_id || '|' || (data->>'DiscountGroup') || '|' || (data->>'PriceIntervals'), ',' order by article_id)
                    from grupa_artykul where article_id between 96961 and 96963"));
            }
            finally { Db.Exec("delete from przedzial_cenowy where przedzial_cenowy_id = :pi; delete from grupa_artykul where article_id between 96961 and 96963", new { pi }); }
        }
    }
}
