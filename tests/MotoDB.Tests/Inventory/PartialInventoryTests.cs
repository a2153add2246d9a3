/*
 * Runs a partial stocktake of location C-01 (94011) in warehouse 942 through the service. It
 * covers the start check, the stock snapshot, per-user scans, generating surplus and shortage
 * documents, reverting, finishing, and closing each document into stock. Prepare wipes every row
 * the tests touch, including document lines and location links, and rebuilds the fixtures. These
 * are two counters, C-01 holding articles 94011 and 94012 (snapshotted at 5 and 2), a location C-K
 * built with the extra "T" flag, and article 94013 with no row in C-01. Started and Counted chain
 * the usual first steps, so a test can begin after the start or after the documents exist.
 */
using System.Linq;
using SelroTro.Ogolne.Dto.Magazyn;
using SelroTro.Ogolne.Models.Inventory;
using SelroTro.RemanentRynek.Services;
using Xunit;

namespace MotoDB.Tests.Inventory
{
    // "check / start a location count", "scan into a location", "generate PLUS-R/MINUS-R", "revert / finish / close":
    // branch/warehouse 942, locations 94011-94012, articles 94011-94013, users 94011-94012.
    public class PartialInventoryTests
    {
        static void Prepare()
        {
            // The scan and status rows are cleared by location range and the snapshots by
            // warehouse, so reruns begin from the same state.
            Db.Exec("delete from remanent_cz_snapshot where nr_magazynu = 942; delete from remanent_cz_skan where lokalizacja_id between 94011 and 94012; delete from remanent_cz_lokalizacje where lokalizacja_id between 94011 and 94012");
            Db.Exec("delete from remanent_cz_dokumenty_powiazanie where lokalizacja_id between 94011 and 94012");
            // This must run before the header deletes on the next line, because it finds lines
            // through the branch 942 headers. The article range also catches lines for 94014
            // written under another branch.
            Db.Exec("delete from pozycja where dokmag_id in (select dokmag_id from dokument_mag where filia_id = 942) or doksp_id in (select doksp_id from dokument_sp where filia_id = 942) or art_id between 94011 and 94014");
            Db.Exec("delete from dokument_sp where filia_id = 942; delete from dokument_mag where filia_id = 942");
            Db.Branch(942, 942);
            Db.User(94011, "Liczacy Jeden");
            Db.User(94012, "Liczacy Dwa");
            Db.Location(94011, 942, "C-01");
            Db.Location(94012, 942, "C-K", "T");
            Db.Article(94011, 942, 5, 2m);
            Db.Article(94012, 942, 2, 3m);
            Db.Article(94013, 942, 0, 1m);
            Db.Stock(94011, 94011, 5, "T");
            Db.Stock(94011, 94012, 2);
        }

        /// <summary>
        /// Starts the count of location 94011 by user 94011, after the check answers "OK"; most
        /// tests build on this state.
        /// </summary>
        static PartialInventoryService Started()
        {
            Prepare();
            var s = new PartialInventoryService();
            Assert.Equal("OK", s.CheckIfPartialRemanentCanBeStarted(94011, 94011));
            s.BeginTemporaryInventory(94011, 94011);
            return s;
        }

        [Fact]
        public void StartingALocation_SnapshotsItsStockAndLocksItForOthers()
        {
            var s = Started();
            // The snapshot copies the location's stock per article, 94011:5 and 94012:2, under the
            // starting user, and the location status becomes 'A'.
            Assert.Equal("94011:5,94012:2", Db.Scalar<string>("select string_agg(art_id || ':' || round(stan_lokalizacja), ',' order by art_id) from remanent_cz_snapshot where lokalizacja_id = 94011 and uzyt_id = 94011"));
            Assert.Equal("A", Db.Scalar<string>("select status from remanent_cz_lokalizacje where lokalizacja_id = 94011"));
            Assert.True(s.IsDuringPartialInventory());
            // the location's articles are locked for sale while it is counted
            Assert.Equal("T,T", Db.Scalar<string>("select string_agg(blokadaremanent, ',') from magazyn where art_id in (94011, 94012)"));
            // The user who started may still pass the check, while user 94012 gets the in-progress
            // message.
            Assert.Equal("OK", s.CheckIfPartialRemanentCanBeStarted(94011, 94011));
            Assert.StartsWith("Lokalizacja w trakcie remanentu", s.CheckIfPartialRemanentCanBeStarted(94011, 94012));
            // starting again does not double the snapshot
            s.BeginTemporaryInventory(94011, 94011);
            Assert.Equal(2, Db.Scalar<int>("select count(*) from remanent_cz_snapshot where lokalizacja_id = 94011"));
        }

        [Fact]
        public void CommissionLocation_CannotBeCountedPartially()
        {
            Prepare();
            // Even with an active status row, another user gets the commission message rather than
            // the in-progress one.
            Db.Exec("insert into remanent_cz_lokalizacje (lokalizacja_id, uzyt_id, status) values (94012, 94012, 'A')");
            Assert.StartsWith("Lokalizacja komisowa", new PartialInventoryService().CheckIfPartialRemanentCanBeStarted(94012, 94011));
        }

        [Fact]
        public void CommissionLocation_NeverCounted_CannotBeCountedPartially()
        {
            Prepare();
            // With no status row at all, the same message comes back, so the refusal does not
            // depend on a status.
            Assert.StartsWith("Lokalizacja komisowa", new PartialInventoryService().CheckIfPartialRemanentCanBeStarted(94012, 94011));
        }

        [Fact]
        public void Scans_AddUpPerUserAndCanBeReset()
        {
            var s = Started();
            // Arguments are location, article, quantity and user. Each add returns 1, and scans
            // are kept per user, so user 94012's 7 stays out of user 94011's total.
            Assert.Equal(1, s.AddPositionToLocalisationPartialInventory(94011, 94011, 3, 94011));
            Assert.Equal(1, s.AddPositionToLocalisationPartialInventory(94011, 94011, 1.5m, 94011));
            Assert.Equal(1, s.AddPositionToLocalisationPartialInventory(94011, 94011, 7, 94012));
            int art = 94011, lok = 94011, uzyt = 94011;
            // The values are passed by ref; user 94011's scans add up to 3 + 1.5 = 4.5.
            Assert.Equal(4.5m, s.GetAmountOfArticles(ref art, ref lok, ref uzyt));
            uzyt = 94013;
            // A user with no scans in the location gets 0.
            Assert.Equal(0m, s.GetAmountOfArticles(ref art, ref lok, ref uzyt));
            // Reset clears every user's scans in the location, including user 94012's 7.
            s.ResetPartialRemanentScan(94011, 94011);
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_skan where lokalizacja_id = 94011"));
        }

        /// <summary>
        /// Produces one of each outcome against the snapshot of 5 and 2, then requires document
        /// generation to succeed.
        /// </summary>
        static void Counted(PartialInventoryService s)
        {
            s.AddPositionToLocalisationPartialInventory(94011, 94011, 4, 94011);   // one short
            s.AddPositionToLocalisationPartialInventory(94011, 94012, 3, 94011);   // one over
            s.AddPositionToLocalisationPartialInventory(94011, 94013, 2, 94011);   // not in the snapshot: two over
            Assert.True(s.GeneratePartialRemanentDocument(94011, 94011));
        }

        [Fact]
        public void GeneratingDocuments_WritesMinusForShortageAndPlusForSurplus()
        {
            var s = Started();
            Counted(s);
            // The shortage of 94011, 5 - 4 = 1, becomes the only line on a dokument_mag document
            // of rodzaj 'Y'.
            Assert.Equal("94011:1", Db.Scalar<string>("select string_agg(p.art_id || ':' || round(p.ilosc), ',') from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.filia_id = 942 and d.rodzaj = 'Y' and d.status = 'Z' and d.znacznik_mag = 16384"));
            // The surplus, 94012 at 3 - 2 = 1 and 94013 at 2 - 0 = 2, is written onto dokument_sp
            // documents of rodzaj 'N'.
            Assert.Equal("94012:1,94013:2", Db.Scalar<string>("select string_agg(p.art_id || ':' || round(p.ilosc), ',' order by p.art_id) from pozycja p join dokument_sp d on d.doksp_id = p.doksp_id where d.filia_id = 942 and d.rodzaj = 'N' and d.status = 'Z' and d.znacznik = 16384"));
            // One link per document kind is stored for the location, 'M' and 'P'.
            Assert.Equal("M,P", Db.Scalar<string>("select string_agg(rodzaj_dokumentu, ',' order by rodzaj_dokumentu) from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011"));
            // the shortage is held back from sale
            Assert.Equal(1m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94011"));
            // Both new documents are then listed as unclosed for branch 942.
            Assert.Equal(2, new SelroTro.MotoDB.Remanent.Services.PartialInventoryDocumentManager().GetUnclosedDocuments(942).Count);
        }

        [Fact]
        public void ScannedRegeneratedCounterpart_TakesTheCoreOfTheSurplusToo()
        {
            var s = Started();
            // Points article 94011 at 94012 through regeneracja_id.
            Db.Exec("update artykul set regeneracja_id = 94012 where art_id = 94011");
            s.AddPositionToLocalisationPartialInventory(94011, 94011, 6, 94011);   // one over, so one core more
            s.AddPositionToLocalisationPartialInventory(94011, 94012, 2, 94011);   // as listed
            Assert.True(s.GeneratePartialRemanentDocument(94011, 94011));
            // The surplus holds the one extra 94011 and also one 94012, even though 94012 was
            // scanned exactly as snapshotted.
            Assert.Equal("94011:1,94012:1", Db.Scalar<string>("select string_agg(p.art_id || ':' || round(p.ilosc), ',' order by p.art_id) from pozycja p join dokument_sp d on d.doksp_id = p.doksp_id where d.filia_id = 942 and d.rodzaj = 'N'"));
        }

        [Fact]
        public void NothingCounted_GeneratesNoDocument()
        {
            var s = Started();
            s.AddPositionToLocalisationPartialInventory(94011, 94011, 5, 94011);
            s.AddPositionToLocalisationPartialInventory(94011, 94012, 2, 94011);
            // Scans equal to the snapshot give no difference, so generation returns false.
            // Location 0 also returns false, and no link is written either way.
            Assert.False(s.GeneratePartialRemanentDocument(94011, 94011));
            Assert.False(s.GeneratePartialRemanentDocument(0, 94011));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011"));
        }

        [Fact]
        public void Reverting_RemovesGeneratedDocumentsAndReleasesTheShortage()
        {
            var s = Started();
            Counted(s);
            // Deletes both documents and their links and returns the reserved 1 to 0. It sets
            // status 'D', which the start check then treats as free for user 94012.
            s.RevertInventoryProcess(94011);
            Assert.Equal(0, Db.Scalar<int>("select count(*) from dokument_mag where filia_id = 942") + Db.Scalar<int>("select count(*) from dokument_sp where filia_id = 942"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011"));
            Assert.Equal(0m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94011"));
            Assert.Equal("D", Db.Scalar<string>("select status from remanent_cz_lokalizacje where lokalizacja_id = 94011"));
            Assert.Equal("OK", s.CheckIfPartialRemanentCanBeStarted(94011, 94012));
        }

        [Fact]
        public void FinishingAndClosing_UpdatesLocationStockAndFinishesTheLocation()
        {
            var s = Started();
            Counted(s);
            // Finishing with true clears the snapshot and scans, sets status 'F' and sets
            // blokadaremanent to 'N' for both articles. The document links stay until each
            // document is closed.
            s.FinishLocalInventory(94011, 94011, true);
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_snapshot where lokalizacja_id = 94011"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_skan where lokalizacja_id = 94011"));
            Assert.Equal("F", Db.Scalar<string>("select status from remanent_cz_lokalizacje where lokalizacja_id = 94011"));
            Assert.Equal("N,N", Db.Scalar<string>("select string_agg(blokadaremanent, ',') from magazyn where art_id in (94011, 94012)"));

            int minus = Db.Scalar<int>("select dokument_id from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011 and rodzaj_dokumentu = 'M'");
            // Closing the minus sets its status to 'W' and takes the shortage from stock: 5 - 1 =
            // 4 in the article total and in its location 94011 row. The link is then dropped.
            s.ClosePartialInventory(new ClosePartialInventoryDTO { DocumentType = GenerateDocumentType.MinusZewnetrzny, DocumentId = minus, BranchId = 942, UserId = 94011 });
            Assert.Equal("W", Db.Scalar<string>("select status from dokument_mag where dokmag_id = :minus", new { minus }));
            Assert.Equal(4m, Db.Scalar<decimal>("select stan_calkowity from magazyn where art_id = 94011"));
            Assert.Equal(4m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where lokalizacja_id = 94011 and art_id = 94011"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_dokumenty_powiazanie where dokument_id = :minus", new { minus }));
        }

        [Fact]
        public void ClosingAMinusWithTwoEqualLinesOfOneArticle_TakesBothFromTheLocation()
        {
            var s = Started();
            Counted(s);
            s.FinishLocalInventory(94011, 94011, true);
            int minus = Db.Scalar<int>("select dokument_id from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011 and rodzaj_dokumentu = 'M'");
            // Duplicates every line of the minus document, so article 94011 now appears on two
            // lines of 1.
            Db.Exec("insert into pozycja (dokmag_id, art_id, ilosc, status, nr_magazynu_poz) select dokmag_id, art_id, ilosc, status, nr_magazynu_poz from pozycja where dokmag_id = :minus", new { minus });
            s.ClosePartialInventory(new ClosePartialInventoryDTO { DocumentType = GenerateDocumentType.MinusZewnetrzny, DocumentId = minus, BranchId = 942, UserId = 94011 });
            // Both lines are taken from the location: 5 - 1 - 1 = 3.
            Assert.Equal(3m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where lokalizacja_id = 94011 and art_id = 94011"));
        }

        [Fact]
        public void ClosingThePlus_ReceivesTheSurplusIntoStockAndTheLocation()
        {
            var s = Started();
            Counted(s);
            s.FinishLocalInventory(94011, 94011, true);
            int plus = Db.Scalar<int>("select dokument_id from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011 and rodzaj_dokumentu = 'P'");
            string numer = Db.Scalar<string>("select numer from dokument_sp where doksp_id = :plus", new { plus });
            // The plus is closed with its number, a summary option, a station and the user, in
            // addition to its id and branch.
            s.ClosePartialInventory(new ClosePartialInventoryDTO { DocumentType = GenerateDocumentType.Pz, DocumentId = plus, DocumentName = numer, BranchId = 942, SummaryOption = 1, Station = "ST", UserId = 94011 });
            // Stock totals after closing: 94012 ends at 3 and 94013 at 2.
            Assert.Equal("3:2", Db.Scalar<string>("select round(m2.stan_calkowity) || ':' || round(m3.stan_calkowity) from magazyn m2, magazyn m3 where m2.art_id = 94012 and m3.art_id = 94013"));
            // The location row of the listed article grows from 2 to 3.
            Assert.Equal(3m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where lokalizacja_id = 94011 and art_id = 94012"));
            // an article found in the location but not listed there is placed in it
            Assert.Equal("94013:2:N", Db.Scalar<string>("select mag_id || ':' || round(stan_calkowity) || ':' || domyslna from mag_lokalizacja where lokalizacja_id = 94011 and art_id = 94013"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_dokumenty_powiazanie where dokument_id = :plus", new { plus }));
        }

        [Fact]
        public void ClosingAPlusWithTwoLinesOfOneArticle_PlacesBothInTheLocation()
        {
            var s = Started();
            Counted(s);
            s.FinishLocalInventory(94011, 94011, true);
            int plus = Db.Scalar<int>("select dokument_id from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011 and rodzaj_dokumentu = 'P'");
            // Duplicates every plus line, so 94012 and 94013 each appear twice.
            Db.Exec("insert into pozycja (doksp_id, art_id, ilosc, status, nr_magazynu_poz) select doksp_id, art_id, ilosc, status, nr_magazynu_poz from pozycja where doksp_id = :plus", new { plus });
            string numer = Db.Scalar<string>("select numer from dokument_sp where doksp_id = :plus", new { plus });
            s.ClosePartialInventory(new ClosePartialInventoryDTO { DocumentType = GenerateDocumentType.Pz, DocumentId = plus, DocumentName = numer, BranchId = 942, SummaryOption = 1, Station = "ST", UserId = 94011 });
            // Every line is placed: 94012 goes 2 + 1 + 1 = 4, and 94013, which had no row, reaches
            // 2 + 2 = 4.
            Assert.Equal("94012:4,94013:4", Db.Scalar<string>("select string_agg(art_id || ':' || round(stan_calkowity), ',' order by art_id) from mag_lokalizacja where lokalizacja_id = 94011 and art_id in (94012, 94013)"));
        }

        [Fact]
        public void ClosingAPlusOfOnlyUnlistedArticles_PlacesThemInTheLocation()
        {
            var s = Started();
            // Scans match the snapshot for 94011 and 94012, so the plus document carries only
            // 94013, which has no row in the location.
            s.AddPositionToLocalisationPartialInventory(94011, 94011, 5, 94011);
            s.AddPositionToLocalisationPartialInventory(94011, 94012, 2, 94011);
            s.AddPositionToLocalisationPartialInventory(94011, 94013, 2, 94011);
            Assert.True(s.GeneratePartialRemanentDocument(94011, 94011));
            s.FinishLocalInventory(94011, 94011, true);
            int plus = Db.Scalar<int>("select dokument_id from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011 and rodzaj_dokumentu = 'P'");
            string numer = Db.Scalar<string>("select numer from dokument_sp where doksp_id = :plus", new { plus });
            s.ClosePartialInventory(new ClosePartialInventoryDTO { DocumentType = GenerateDocumentType.Pz, DocumentId = plus, DocumentName = numer, BranchId = 942, SummaryOption = 1, Station = "ST", UserId = 94011 });
            Assert.Equal("94013:2:N", Db.Scalar<string>("select mag_id || ':' || round(stan_calkowity) || ':' || domyslna from mag_lokalizacja where lokalizacja_id = 94011 and art_id = 94013"));
        }

        [Fact]
        public void ArticleFoundInALocation_IsAddedToIt()
        {
            var s = Started();
            // Returns 1 and leaves exactly one mag_lokalizacja row for 94013 in location 94011.
            Assert.Equal(1, s.AddNewArticleToLocalisationPartialInventory(94013, 94011, 94013, 94011));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from mag_lokalizacja where lokalizacja_id = 94011 and art_id = 94013"));
        }

        [Fact]
        public void StartCheck_AnswersByTheLocationStatus()
        {
            Prepare();
            var s = new PartialInventoryService();
            // With no status row, a user other than the starter may begin.
            Assert.Equal("OK", s.CheckIfPartialRemanentCanBeStarted(94011, 94012));
            foreach (var (status, wynik) in new[] { ("S", "Lokalizacja została zeskanowana"), ("F", "Lokalizacja została zeskanowana"), ("D", "OK"), ("N", "OK"),
                                                    ("C", "Lokalizacja w trakcie remanentu"), ("A", "Lokalizacja w trakcie remanentu") })
            {
                // Replaces the status row on each round, owned by user 94011, then asks as user
                // 94012.
                Db.Exec("delete from remanent_cz_lokalizacje where lokalizacja_id = 94011; insert into remanent_cz_lokalizacje (lokalizacja_id, uzyt_id, status) values (94011, 94011, :status)", new { status });
                Assert.StartsWith(wynik, s.CheckIfPartialRemanentCanBeStarted(94011, 94012));
            }
            // the user who started the count may go on
            Assert.Equal("OK", s.CheckIfPartialRemanentCanBeStarted(94011, 94011));
        }

        [Fact]
        public void AFailingLine_LeavesNoHalfBuiltDocument()
        {
            var s = Started();
            Db.Article(94014, 941, 0, 1m);   // stock row in another warehouse only
            s.AddPositionToLocalisationPartialInventory(94011, 94011, 4, 94011);
            s.AddPositionToLocalisationPartialInventory(94011, 94014, 1, 94011);
            // Generation fails as a whole: the valid 94011 shortage is not kept either, so no
            // document of either kind remains.
            Assert.False(s.GeneratePartialRemanentDocument(94011, 94011));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from dokument_sp where filia_id = 942") + Db.Scalar<int>("select count(*) from dokument_mag where filia_id = 942"));
            // no link to a rolled-back document is kept for the location
            Assert.Equal(0, Db.Scalar<int>("select count(*) from remanent_cz_dokumenty_powiazanie where lokalizacja_id = 94011"));
            // The reservation for the shortage of 1 is undone as well.
            Assert.Equal(0m, Db.Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 94011"));
        }
    }
}
