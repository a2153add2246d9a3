/*
 * Exercises the price-shaping history and article-group sources against the shared database, using
 * articles 96101, 96102 and 96201 and user 96001 created through the articles Db helper. The
 * history tests save a batch through HistorySource.CreateNew, read its generated change id back
 * with direct SQL, then check the stored rows, a revert batch and the daily summary. Each history
 * test starts from Setup, so the articles have known sales prices that must come back as old
 * values. The concurrency test holds an exclusive table lock while two saves run on worker
 * threads, and the group test walks one article's tree assignment through create, replace, edit
 * and remove.
 */
using System;
using System.Linq;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Services;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class PriceShapingHistoryTests
    {
        /// <summary>
        /// Used both as every saved row's user_id and as the uzytkownik row whose nazwisko_imie is
        /// expected back as user_name.
        /// </summary>
        private const int User = 96001;

        /// <summary>
        /// Recreates both articles with sales prices 20 and 30, which later come back as old_value,
        /// and the user row; deleting before inserting lets the tests rerun on the same database.
        /// </summary>
        private static void Setup()
        {
            Db.Article(96101, "T96", "H1", 10m, 20m);
            Db.Article(96102, "T96", "H2", 10m, 30m);
            Db.Exec("delete from uzytkownik where uzyt_id = :u; insert into uzytkownik (uzyt_id, login, nazwisko_imie) values (:u, 't96', 'Tester 96')", new { u = User });
        }

        [Fact]
        public void ABatchIsRecordedReadAndRevertedAsANewSwappedBatch()
        {
            Setup();
            var src = new HistorySource();
            // One timestamp serves both rows and the change id check, so the month and year
            // asserted below come from the moment the batch was saved.
            var now = DateTime.Now;
            src.CreateNew(new[]
            {
                new HistoriaDTO { date_time = now, prefix = "T96", index = "H1", new_value = 25m, user_id = User },
                new HistoriaDTO { date_time = now, prefix = "T96", index = "H2", new_value = 33m, user_id = User },
            });
            // The newest history row of article 96101 carries the change id of the batch just
            // saved; ordering by id desc picks it over rows left by earlier runs.
            string change = Db.Scalar<string>("select change_id from ksztaltowanie_ceny_historia where article_id = 96101 order by id desc limit 1");
            // The search for '/' starts past the "ZM/" prefix, so the id must end in /month/year
            // of the save, with the month unpadded since it is formatted from an int.
            Assert.Equal($"/{now.Month}/{now.Year}", change.Substring(change.IndexOf('/', 3)));
            Assert.StartsWith("ZM/", change);

            // Name, old price and article id come from the article, not from the caller.
            var rows = src.GetAllPositions(change).OrderBy(r => r.article_id).ToArray();
            Assert.Equal(new[] { 96101, 96102 }, rows.Select(r => r.article_id));
            Assert.Equal(new[] { 20m, 30m }, rows.Select(r => r.old_value));
            Assert.Equal("Art H1", rows[0].name);
            Assert.Equal("Tester 96", rows[0].user_name);

            // The revert is recorded as a new batch, found again as the newest row of the article.
            src.RevertChanges(new[] { change }, User);
            string rev = Db.Scalar<string>("select change_id from ksztaltowanie_ceny_historia where article_id = 96101 order by id desc limit 1");
            Assert.StartsWith("Rev_ZM/", rev);
            // The revert swaps the values: its new_value is the price before the batch (20) and
            // its old_value the batch's price (25).
            var reverted = src.GetAllPositions(new[] { rev }).Single(r => r.article_id == 96101);
            Assert.Equal(20m, reverted.new_value);
            Assert.Equal(25m, reverted.old_value);

            // Filtered to today, the simple view has one entry per change id; the original batch
            // counts its two articles.
            var simple = src.GetAllPositionsSimpleView(new KsztaltowanieCenyHistoryFilters { DateFrom = now.Date, DateTo = now.Date });
            Assert.Equal(2, simple.Single(s => s.change_id == change).count);
        }

        [Fact]
        public void RevertOfSelectedArticlesRecordsOnlyThoseRowsSwapped()
        {
            Setup();
            var src = new HistorySource();
            src.CreateNew(new[]
            {
                new HistoriaDTO { date_time = DateTime.Now, prefix = "T96", index = "H1", new_value = 21m, user_id = User },
                new HistoriaDTO { date_time = DateTime.Now, prefix = "T96", index = "H2", new_value = 31m, user_id = User },
            });
            string change = Db.Scalar<string>("select change_id from ksztaltowanie_ceny_historia where article_id = 96102 order by id desc limit 1");
            // This overload takes article ids and the change id, so only 96102 is reverted and the
            // copy holds just that row, with 31 and 30 swapped.
            src.RevertChanges(new[] { 96102 }, User, change);
            string copy = Db.Scalar<string>("select change_id from ksztaltowanie_ceny_historia where article_id = 96102 order by id desc limit 1");
            Assert.StartsWith("Rev_ZM/", copy);
            var row = src.GetAllPositions(copy).Single();
            Assert.Equal(96102, row.article_id);
            Assert.Equal(30m, row.new_value);
            Assert.Equal(31m, row.old_value);
        }

        [Fact]
        public void TwoBatchesSavedAtTheSameTimeGetDifferentChangeIds()
        {
            Setup();
            System.Threading.Tasks.Task[] saves;
            // The lock is held by this connection's transaction; disposing the uncommitted
            // transaction at the end of the block rolls it back and frees the table for both
            // saves.
            using (var c = SelroTro.MotoDB.SVDBManager.OpenConnection())
            using (var t = c.BeginTransaction())
            {
                // Holds both inserts back until each save has taken its number.
                Dapper.SqlMapper.Execute(c, "lock table ksztaltowanie_ceny_historia in exclusive mode", transaction: t);
                // Two separate HistorySource instances each save a one-row batch, for H1 and H2,
                // on thread-pool threads.
                saves = new[] { "H1", "H2" }.Select(i => System.Threading.Tasks.Task.Run(() => new HistorySource().CreateNew(new[] {
                    new HistoriaDTO { date_time = DateTime.Now, prefix = "T96", index = i, new_value = 40m, user_id = User } }))).ToArray();
                // Polls up to 200 times at 50 ms (about 10 s) until pg_stat_activity shows at
                // least two sessions waiting on a lock; if that never happens the loop ends and
                // the test goes on anyway.
                for (int n = 0; n < 200 && Db.Scalar<long>("select count(*) from pg_stat_activity where datname = current_database() and wait_event_type = 'Lock'") < 2; n++)
                    System.Threading.Thread.Sleep(50);
            }
            System.Threading.Tasks.Task.WaitAll(saves);
            // The two newest rows at price 40 by this user are the two saves, and they must carry
            // two distinct change ids.
            Assert.Equal(2, Db.Scalar<long>("select count(distinct change_id) from (select change_id from ksztaltowanie_ceny_historia where user_id = :u and new_value = 40 order by id desc limit 2) x", new { u = User }));
        }

        [Fact]
        public void ArticleTreePositionsAreAssignedEditedAndRemoved()
        {
            Db.Article(96201, "T96", "G1");
            var src = new ArticleGroupSource();
            // Clears any group assignment left on the article by an earlier run.
            src.RemovePositions(new[] { 96201 });
            src.CreateNew(new GrupaArtykulDTO { ArticleID = 96201, DiscountGroup = 96001, SubGroup = 96002 });
            // A new assignment replaces the article's earlier one.
            src.CreateNew(new GrupaArtykulDTO { ArticleID = 96201, DiscountGroup = 96003 });
            var pos = src.GetAllPositions(96201).Single();
            Assert.Equal(96003, pos.DiscountGroup);
            // SubGroup, not given in the second CreateNew, reads back as 0, so the earlier row was
            // replaced rather than merged.
            Assert.Equal(0, pos.SubGroup);

            pos.Rotation = 96004;
            src.EditPosition(pos);
            Assert.Equal(96004, src.GetAllPositions(96201).Single().Rotation);

            // Removal goes by value and column name, so it deletes every assignment in discount
            // group 96003, this article's included.
            src.RemovePositions(new[] { 96003 }, "DiscountGroup");
            Assert.Empty(src.GetAllPositions(96201));
        }
    }
}
