/*
 * Checks the helpers behind the partial stocktake grid against a live database: locking snapshot
 * rows for editing, grid rows with location and counter names, FIFO prices, listing and removing
 * scans, location statuses, open documents and the stock block flag. Each test first calls
 * Prepare, which wipes and rebuilds the warehouse 941 fixtures. Because of this, no test depends
 * on what another left behind. Ids in the 94001-94003 range keep these rows apart from the other
 * inventory test class, which uses 942 and 94011-94014.
 */
using System.Linq;
using SelroTro.MotoDB.Remanent.Helpers;
using SelroTro.MotoDB.Remanent.Services;
using Xunit;

namespace MotoDB.Tests.Inventory
{
    // UI helpers for the partial-stocktake grid: branch/warehouse 941, locations 94001-94003, articles 94001-94002, users 94001-94002.
    public class PartialInventoryGridTests
    {
        /// <summary>
        /// Clears and rebuilds the fixtures, then writes two snapshot rows for location 94001,
        /// counted by user 94001, with quantities 5 and 2. The grid and locking tests read these
        /// rows back.
        /// </summary>
        static void Prepare()
        {
            // The scan and status tables are cleared by location id range and the snapshot by
            // warehouse. This lets a rerun after a failed test start from the same state.
            Db.Exec("delete from remanent_cz_snapshot where nr_magazynu = 941; delete from remanent_cz_skan where lokalizacja_id between 94001 and 94003; delete from remanent_cz_lokalizacje where lokalizacja_id between 94001 and 94003");
            Db.Exec("delete from dokument_sp where filia_id = 941; delete from dokument_mag where filia_id = 941");
            Db.Branch(941, 941);
            Db.User(94001, "Liczacy Pierwszy");
            Db.User(94002, "Liczacy Drugi");
            Db.Location(94001, 941, "P-01");
            Db.Location(94002, 941, "P-02");
            // K-01 gets the extra "T" argument; the status test expects this location to be left
            // out of the list.
            Db.Location(94003, 941, "K-01", "T");
            Db.Article(94001, 941, 5, 2.5m);
            Db.Article(94002, 941, 2, 4m);
            Db.Stock(94001, 94001, 5, "T");
            Db.Stock(94001, 94002, 2);
            Db.Exec(@"insert into remanent_cz_snapshot (art_id, nr_magazynu, lokalizacja_id, stan_lokalizacja, uzyt_id, filia_id, prefiks_indeks_rem, login_rem)
                      values (94001, 941, 94001, 5, 94001, 941, 'I4I94001', 'u94001'), (94002, 941, 94001, 2, 94001, 941, 'I4I94002', 'u94001')");
        }

        [Fact]
        public void SnapshotRow_IsLockedForOneEditorUntilReleased()
        {
            Prepare();
            var h = new PartialInventorySnapshotHandler();
            // With warehouse 941 first and user 94002 last, the lock is taken. The row returns its
            // snapshot quantity 5, and edycja_id records 94002 as the editor.
            var row = h.LockSnapShotForEditing(941, 94001, 94001, 94002);
            Assert.NotNull(row);
            Assert.Equal(5m, row.LocalisationQuantity);
            Assert.Equal(94002, Db.Scalar<int>("select edycja_id from remanent_cz_snapshot where art_id = 94001 and nr_magazynu = 941"));
            // A different user asking for the same row while it is held gets null instead of a
            // row.
            Assert.Null(h.LockSnapShotForEditing(941, 94001, 94001, 94001));
            // Releasing returns the number of rows freed, 1 here, after which user 94001 can take
            // the lock.
            Assert.Equal(1, h.ReleaseTheLock(94001, 94001));
            Assert.NotNull(h.LockSnapShotForEditing(941, 94001, 94001, 94001));
        }

        [Fact]
        public void Grid_ListsSnapshotRowsWithNamesAndPricesAndRemovesScans()
        {
            Prepare();
            var h = new PartialInventorySnapshotHandler();
            // The result is filtered to warehouse 941 before checking, so rows from other
            // warehouses in the shared database cannot affect the asserts.
            var rows = h.GetAllPositionFromSnapShot(941, 941, "").Where(r => r.WarhouseId == 941).ToList();
            Assert.Equal(new[] { 94001, 94002 }, rows.Select(r => r.ArticleId).Distinct().OrderBy(a => a));
            Assert.All(rows, r => Assert.Equal("P-01", r.LocalisationName));
            Assert.All(rows, r => Assert.Equal("Liczacy Pierwszy", r.UserName));

            // Prices come back per article and location and match the values 2.5 and 4 given in
            // Prepare.
            var prices = h.SummaryPriceForArticle(941);
            Assert.Contains(prices, p => p.ArticleID == 94001 && p.PriceFifo == 2.5m && p.Location == 94001);
            Assert.Contains(prices, p => p.ArticleID == 94002 && p.PriceFifo == 4m);

            // The scan is inserted directly and its rskan_id is read from the returning clause.
            // Removing it succeeds once, and the second call reports false because no row matches.
            int scanId = Db.Scalar<int>("insert into remanent_cz_skan (art_id, lokalizacja_id, uzyt_id, ilosc) values (94001, 94001, 94001, 3) returning rskan_id");
            Assert.True(h.RemoveScanArticle(scanId));
            Assert.False(h.RemoveScanArticle(scanId));
        }

        [Fact]
        public void Scans_AreListedForTheRequestedLocationsOnly()
        {
            Prepare();
            Db.Exec("insert into remanent_cz_skan (art_id, lokalizacja_id, uzyt_id, ilosc) values (94001, 94001, 94001, 3), (94002, 94002, 94002, 1)");
            // Only location 94001 is requested, so the scan in 94002 must not appear. Each entry
            // is formatted as location name, article id and whole quantity.
            var scans = new PartialInventoryScanHandler().GetPositions(new() { new SelroTro.Ogolne.Models.Inventory.InventoryPartial { LocalisationId = 94001 } });
            Assert.Equal("P-01:94001:3", string.Join(",", scans.Select(x => x.Name + ":" + x.ArticleId + ":" + x.Quantity.ToString("0"))));
        }

        [Fact]
        public void Grid_ListsAnArticleStoredInTwoLocationsOnce()
        {
            Prepare();
            // Article 94001 now also has stock in location 94002, yet the grid must still hold a
            // single row for it.
            Db.Stock(94002, 94001, 1);
            Assert.Single(new PartialInventorySnapshotHandler().GetAllPositionFromSnapShot(941, 941, ""), r => r.ArticleId == 94001);
        }

        [Fact]
        public void LocationStatuses_ListUncountedLocationsAndDropFinishedOnes()
        {
            Prepare();
            Db.Exec("insert into remanent_cz_lokalizacje (lokalizacja_id, uzyt_id, status) values (94001, 94001, 'A'), (94002, 94002, 'F')");
            var s = new PartialInventoryLocalisationStatusHandler();
            var statuses = s.GetWarehouseLocalisationsStatuses(941).OrderBy(x => x.LocalisationId).ToList();
            // the consignment location K-01 is left out
            Assert.Equal(new[] { 94001, 94002 }, statuses.Select(x => x.LocalisationId));
            Assert.Equal(SelroTro.Ogolne.Models.Inventory.LocalisationStatus.Active, statuses[0].LocalisationStatus());
            Assert.Equal(SelroTro.Ogolne.Models.Inventory.LocalisationStatus.Finished, statuses[1].LocalisationStatus());
            Assert.Equal(941, s.GetSingleLocalisationStatus(94001).WarehouseId);

            var rows = new PartialInventoryLocalisationHandler().GetPositions(new() { new SelroTro.Ogolne.Models.Inventory.InventoryPartial { LocalisationId = 94001 } });
            Assert.Equal(SelroTro.Ogolne.Models.Inventory.LocalisationStatus.Active, rows.Single().Status);

            // Removes the 'F' status row. The location is still listed afterwards, with a null
            // status that maps to None.
            s.RemoveBFinisedLocalization();
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_lokalizacje where lokalizacja_id = 94002"));
            var none = s.GetWarehouseLocalisationsStatuses(941).Single(x => x.LocalisationId == 94002);
            Assert.Null(none.Status);
            Assert.Equal(SelroTro.Ogolne.Models.Inventory.LocalisationStatus.None, none.LocalisationStatus());
        }

        [Fact]
        public void UnclosedDocuments_AreTheBranchOpenPartialStocktakeOnes()
        {
            Prepare();
            // Only PLUS/1 and MINUS/1 should be listed: PLUS/2 differs by status 'W' and PLUS/3 by
            // a zero znacznik.
            Db.Exec(@"insert into dokument_sp (doksp_id, numer, rodzaj, status, filia_id, znacznik) values (94001, 'PLUS/1', 'N', 'Z', 941, 16384), (94002, 'PLUS/2', 'N', 'W', 941, 16384), (94003, 'PLUS/3', 'N', 'Z', 941, 0);
                      insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, znacznik_mag) values (94001, 'MINUS/1', 'Y', 'Z', 941, 16384)");
            var docs = new PartialInventoryDocumentManager().GetUnclosedDocuments(941);
            Assert.Equal(new[] { "MINUS/1", "PLUS/1" }, docs.Select(d => d.DocumentName).OrderBy(n => n));
        }

        [Fact]
        public void ArticleBlockedByPartialInventory_FollowsTheStockFlag()
        {
            Prepare();
            var iso = new InventorySpecialOperations(new PartialInventorySnapshotHandler());
            // False after Prepare, then true once blokadaremanent is 'T'; the in-progress check
            // then also reports true.
            Assert.False(iso.IsArticleBlockedByPartialInventory(94001, 941));
            Db.Exec("update magazyn set blokadaremanent = 'T' where art_id = 94001");
            Assert.True(iso.IsArticleBlockedByPartialInventory(94001, 941));
            Assert.True(iso.IsDuringPartialInventory());
        }
    }
}
