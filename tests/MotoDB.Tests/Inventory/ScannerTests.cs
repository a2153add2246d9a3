/*
 * These tests check scanner counting in SVRemanentRynek against fixed rows for warehouse 945.
 * Every test starts with Prepare. Prepare wipes that warehouse's snapshot, scan and bad-code rows,
 * rebuilds the branch, users, location, articles and barcodes, and takes a snapshot covering only
 * articles 94041 and 94042. Article 94043 has a barcode but stays outside the snapshot, which lets
 * the tests scan an article the snapshot doesn't hold. Results are checked both through the
 * library's return values and by querying remanent_snapshot and mag_lokalizacja directly.
 */
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Inventory
{
    // Counting with a handheld scanner on a zeroed snapshot: branch/warehouse 945, articles 94041-94043, location 94041, users 94041-94042.
    public class ScannerTests
    {
        /// <summary>
        /// When zeroed is false, the snapshot is created without zeroing, and the refusal test
        /// relies on that.
        /// </summary>
        static SVRemanentRynek Prepare(bool zeroed = true)
        {
            // Scans are deleted before snapshots because they are selected through the snapshot's
            // rs_id.
            Db.Exec("delete from remanent_skan where rs_id in (select rs_id from remanent_snapshot where nr_magazynu = 945); delete from remanent_snapshot where nr_magazynu = 945");
            Db.Exec("delete from artykul_kodkreskowy where art_id between 94041 and 94043; delete from remanent_blednekody where nr_magazynu = 945");
            Db.Branch(945, 945);
            Db.User(94041, "Skaner Jeden");
            Db.User(94042, "Skaner Dwa");
            Db.Location(94041, 945, "S-01");
            Db.Article(94041, 945, 6, 1m);
            Db.Article(94042, 945, 2, 1m);
            Db.Article(94043, 945, 1, 1m);
            // Only article 94041 is stocked at the location, as the default location, with 6
            // units.
            Db.Stock(94041, 94041, 6, "T");
            // Article 94042 gets no barcode, so it can only be scanned by article id.
            Db.Exec("insert into artykul_kodkreskowy (art_id, kod_kreskowy) values (94041, '5900094041'), (94043, '5900094043')");
            var r = new SVRemanentRynek();
            // The filter keeps the snapshot to 94041–94042. An empty return means the snapshot was
            // built without errors.
            Assert.Empty(r.PrzygotujDaneDoMigawkiRyn(945, "a.art_id between 94041 and 94042", false, 94041, 945, 0, zeroed, false, false, false, out _));
            return r;
        }

        [Fact]
        public void ScanningBarcodes_AddsToTheCountAndListsScans()
        {
            var r = Prepare();
            // On a zeroed snapshot the counted quantity starts at 0 even though the article holds
            // 6 units.
            Assert.Equal(0m, Db.Scalar<decimal>("select stan_stwierdzony from remanent_snapshot where art_id = 94041"));
            var row = r.ZeskanujArtykulRyn(0, 945, "5900094041", 2, 94041, 945, 94041);
            Assert.StartsWith("94041|", row);
            // A second user adds 3 by article id. Counts from all users add up, so the counted
            // quantity becomes 2 + 3 = 5.
            Assert.Equal(1, r.ZapiszSkanWMigawce(94041, 3, 945, 94042, null));
            Assert.Equal(5m, Db.Scalar<decimal>("select stan_stwierdzony from remanent_snapshot where art_id = 94041 and ostatni = 'T'"));
            // Only the calling user's scans are returned, so this is 2 and not 5.
            Assert.Equal(2m, r.ZwrocIloscJuzZeskanowanaRemanent(94041, 945, 94041));
            // After scanning, the row carries no edit lock.
            Assert.Null(Db.Scalar<int?>("select edycja_id from remanent_snapshot where art_id = 94041"));

            int rsId = Db.Scalar<int>("select rs_id from remanent_snapshot where art_id = 94041");
            var scans = r.ZaladujListeZeskanowanychRyn(rsId);
            Assert.Equal(2, scans.Rows.Count);
            // The scan to delete is found by the scanning user's name.
            string first = scans.Rows.Cast<System.Data.DataRow>().Single(d => d["nazwisko_imie"].ToString() == "Skaner Jeden")["rskan_id"].ToString(); int firstId = int.Parse(first);
            Assert.True(r.UsunPozycjeSkanRyn(firstId, 94041, 945, 3, 94041));
            // Removing the first user's scan of 2 leaves 5 − 2 = 3.
            Assert.Equal(3m, Db.Scalar<decimal>("select stan_stwierdzony from remanent_snapshot where art_id = 94041"));
            Assert.Single(r.ZaladujListeZeskanowanychRyn(rsId).Rows);
        }

        [Fact]
        public void ScanningOutsideTheSnapshot_AddsTheArticleOrRejects()
        {
            var r = Prepare();
            // A barcode that matches no article returns "0".
            Assert.Equal("0", r.ZeskanujArtykulRyn(0, 945, "NIEZNANY", 1, 94041, 945, null));
            // A known barcode outside the snapshot adds the article with the scanned quantity 1.
            Assert.StartsWith("94043|", r.ZeskanujArtykulRyn(0, 945, "5900094043", 1, 94041, 945, null));
            Assert.Equal(1m, Db.Scalar<decimal>("select stan_stwierdzony from remanent_snapshot where art_id = 94043 and nr_magazynu = 945"));
            // 94143 is not created by the fixture, so saving a scan for it returns 0.
            Assert.Equal(0, r.ZapiszSkanWMigawce(94043 + 100, 1, 945, 94041, null));

            // With int.MinValue as the article, the bad-code row is stored with art_id null, as
            // the query below expects.
            r.WstawBlednyArtykul(int.MinValue, "NIEZNANY", 94041, 1, 945);
            Assert.Equal(1, Db.Scalar<int>("select count(*) from remanent_blednekody where nr_magazynu = 945 and art_id is null and kodkreskowy = 'NIEZNANY'"));
        }

        [Fact]
        public void Scanning_IsRefusedOnANotZeroedSnapshotOrALockedRow()
        {
            var r = Prepare(false);
            // A snapshot that isn't zeroed refuses scans, with "Z|" here and -3 from the save
            // below.
            Assert.Equal("Z|", r.ZeskanujArtykulRyn(94041, 945, "", 1, 94041, 945, null));
            Assert.Equal(-3, r.ZapiszSkanWMigawce(94042, 1, 945, 94041, null));
            // Zeroes the snapshot and locks its rows for user 94042.
            Db.Exec("update remanent_snapshot set zerowanie = 'T', edycja_id = 94042 where nr_magazynu = 945");
            // On a locked row the scan returns "B|" plus the locking user's name, and the save
            // below returns -2.
            Assert.Equal("B|Skaner Dwa", r.ZeskanujArtykulRyn(94041, 945, "", 1, 94041, 945, null));
            Assert.Equal(-2, r.ZapiszSkanWMigawce(94041, 1, 945, 94041, null));
        }

        [Fact]
        public void Reader_AddsLocationArticlesAndMovesCountsBetweenLocations()
        {
            var r = Prepare();
            // Removes 94041 from the snapshot so that the reader path can add it again.
            Db.Exec("delete from remanent_snapshot where art_id = 94041; update magazyn set stan_rezerwacji = 0 where art_id = 94041");
            // The location holds only article 94041, so one article is added.
            Assert.Equal(1, r.DodajArtykulyDoMigawkiCzytnik(945, 945, 94041, 94041));
            Assert.True(r.SprawdzCzyArtykulJuzWMigawce(94041, 945, 945));
            // Adding the article zeroes its stock at the location (6 before, 0 after).
            Assert.Equal(0m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where lokalizacja_id = 94041 and art_id = 94041"));
            Assert.Equal(1, r.ZapiszSkanWMigawce(94041, 4, 945, 94041, 94041));
            // A scan saved with a location id also writes the count to that location's
            // mag_lokalizacja row.
            Assert.Equal(4m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where lokalizacja_id = 94041 and art_id = 94041"));
            Assert.Contains("945|F945", r.ZwrocFilie());
            Assert.Equal(new[] { "945|MAG945" }, r.ZwrocMagazynyFilii(945));
        }

        [Fact]
        public void Reader_PlacesANewArticleInALocationAndTheSnapshot()
        {
            var r = Prepare();
            Db.Location(94042, 945, "S-02");
            // 94041 is already in the snapshot, and the call still returns 1.
            Assert.Equal(1, r.DodajArtDoLokalizacjiIdoMigawkiCzytnik(94041, 94041, 945, 945, 94041, 94042));
            // 94043 is neither at location 94042 nor in the snapshot. The checks below show it was
            // added to both.
            Assert.Equal(1, r.DodajArtDoLokalizacjiIdoMigawkiCzytnik(94043, 94043, 945, 945, 94041, 94042));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from mag_lokalizacja where lokalizacja_id = 94042 and art_id = 94043"));
            Assert.True(r.SprawdzCzyArtykulJuzWMigawce(94043, 945, 945));
            int rsId = Db.Scalar<int>("select rs_id from remanent_snapshot where art_id = 94043 and ostatni = 'T'");
            // The zone passed to the update is stored as strefa_rem on that snapshot row.
            Assert.Equal(1, r.UpdateLokalizacji(94043, 945, 94041, "S-02", rsId));
            Assert.Equal("S-02", Db.Scalar<string>("select strefa_rem from remanent_snapshot where rs_id = :rsId", new { rsId }));
        }
    }
}
