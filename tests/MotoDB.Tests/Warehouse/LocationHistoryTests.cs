/*
 * Tests HistoriaLokalizacji, which writes and reads two history tables: moves of an article
 * between locations (historia_lokalizacji_artykulu) and count changes on a location
 * (historia_stanu_lokalizacji_artykulu). Prepare clears both tables for the test ids and seeds a
 * user and three locations of warehouse 961, the third flagged komis. It also adds four articles
 * with 5 on stock and five article-location links with differing stock and default flags. Each
 * test calls the writers and then checks the result through the readers or with direct SQL.
 * Because Db.Article gives each stock row the article's id, artykul_id and magazyn_id match
 * throughout.
 */
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Models;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Location history: article 96001..96004, locations 96001..96003 of warehouse 961, user 96001.
    public class LocationHistoryTests
    {
        static void Prepare()
        {
            Db.Exec("delete from historia_lokalizacji_artykulu where artykul_id between 96001 and 96004 or magazyn_id between 96001 and 96004");
            Db.Exec("delete from historia_stanu_lokalizacji_artykulu where artykul_id between 96001 and 96004 or magazyn_id between 96001 and 96004");
            Db.User(96001, "Magazynier Testowy");
            Db.Location(96001, 961, "A-01");
            Db.Location(96002, 961, "A-02");
            Db.Location(96003, 961, "KOMIS", "komis = 'T'");
            for (int a = 96001; a <= 96004; a++) Db.Article(a, 961, 5);
            // Links: 96001 on A-01 as default with 5 and on A-02 with 0; 96002 on A-02 with 0;
            // 96003 on the komis location with 0; 96004 on A-02 with 3.
            Db.Exec(@"insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna) values
                (96001, 96001, 96001, 5, 'T'), (96002, 96001, 96001, 0, 'N'), (96002, 96002, 96002, 0, 'N'), (96003, 96003, 96003, 0, 'N'), (96002, 96004, 96004, 3, 'N')");
        }

        [Fact]
        public void EmptyingLocation_IsListedInCountAndMoveHistory()
        {
            Prepare();
            var hl = new HistoriaLokalizacji();
            // A count entry and a move entry are written for article 96001 at location 96001.
            Assert.True(hl.AddToHitoryState(96001, 96001));
            Assert.True(hl.AddHistoryForLocation(96001, 96001));

            // The count entry reads back as 5 to 0 at A-01, with A-01 as default and the user's
            // name and prefixed index resolved.
            var counts = hl.GetListOfArticleCountChanges(96001, 961);
            var c = Assert.Single(counts);
            Assert.Equal(5m, c.PoprzedniaIlosc);
            Assert.Equal(0m, c.NowaIlosc);
            Assert.Equal("A-01", c.NazwaLokalizacji);
            Assert.Equal(96001, c.DomyslnaLokalizacja);
            Assert.Equal("Magazynier Testowy", c.UzytkownikNazwa);
            Assert.Equal("W6I96001", c.PrefiksIndeks);

            var moves = hl.ListOfArticleHistory(96001);
            var m = Assert.Single(moves);
            Assert.Equal(96001, m.PoprzedniaLokalizacjaId);
            Assert.Equal("A-01", m.NazwaPoprzedniejLokalizacji);
            // A move with no new location reads back as -1 with an empty name.
            Assert.Equal(-1, m.NowaLokalizacjaId);
            Assert.Equal("", m.NazwaNowejLokalizacji);
            Assert.Equal(96001, m.MagId);
        }

        [Fact]
        public void CountHistory_RowWithoutDefaultLocationIsListed()
        {
            Prepare();
            // A count row whose default is null, inserted directly.
            Db.Exec(@"insert into historia_stanu_lokalizacji_artykulu (artykul_id, magazyn_id, uzytkownik_id, lokalizacja_id, poprzednia_ilosc, nowa_ilosc, lokalizacja_domyslna_id, data_zmiany)
                values (96001, 96001, 96001, 96002, 1, 2, null, now())");
            var c = Assert.Single(new HistoriaLokalizacji().GetListOfArticleCountChanges(96001, 961));
            Assert.Equal(2m, c.NowaIlosc);
            // A null default location reads back as -1.
            Assert.Equal(-1, c.DomyslnaLokalizacja);
        }

        [Fact]
        public void ZeroStockRemoval_SkipsDefaultAndCommissionLocations()
        {
            Prepare();
            var hl = new HistoriaLokalizacji();
            Assert.True(hl.AddHisoryForWarehouse(961, 96001));
            // only non-default, non-commission rows with zero stock: 96001@96002 and 96002@96002
            var rows = Db.Scalar<string>("select string_agg(artykul_id || '@' || poprzednia_lokalizacja_id, ',' order by artykul_id) from historia_lokalizacji_artykulu where artykul_id between 96001 and 96004");
            // Left out: 96001 on A-01 is the default and holds 5, 96003 sits on the komis
            // location, and 96004 on A-02 holds 3.
            Assert.Equal("96001@96002,96002@96002", rows);

            Db.Exec("delete from historia_lokalizacji_artykulu where artykul_id between 96001 and 96004");
            // Limited to location 96002, the two zero-stock links there (articles 96001 and 96002)
            // each get a removal row.
            Assert.True(hl.AddHistoryForLocalisationWhileDeletingArticlesWithZero(96002, 96001));
            Assert.Equal(2, Db.Scalar<int>("select count(*) from historia_lokalizacji_artykulu where artykul_id between 96001 and 96004 and nowa_lokalizacja_id is null"));
        }

        [Fact]
        public void RemoveArticleFromLocation_WritesRemovalAndCountToZeroOnlyWithStock()
        {
            Prepare();
            var hl = new HistoriaLokalizacji();
            // The article leaves A-02 with 3 on stock, so both a removal row and a count entry to
            // 0 are written.
            Assert.True(hl.RemoveArticleFromLocation(new Article { ArtID = 96004, MagID = 96004, Stan_Calkowity = "3" }, 96002, 96001));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from historia_lokalizacji_artykulu where artykul_id = 96004 and poprzednia_lokalizacja_id = 96002 and nowa_lokalizacja_id is null"));
            var c = Assert.Single(hl.GetListOfArticleCountChanges(96004, 961), x => x.LokalizacjaId == 96002 && x.NowaIlosc == 0);
            Assert.Null(c.PoprzedniaIlosc); // first count entry of the location

            // stock "0" (or text that does not parse): no count entry
            Assert.True(hl.RemoveArticleFromLocation(new Article { ArtID = 96002, MagID = 96002, Stan_Calkowity = "x" }, 96002, 96001));
            // No count entry is written for the unparsable stock.
            Assert.Equal(0, Db.Scalar<int>("select count(*) from historia_stanu_lokalizacji_artykulu where artykul_id = 96002"));
        }

        [Fact]
        public void CountHistory_ContinuesFromLastEntryAndNewDefaultIsRecorded()
        {
            Prepare();
            var hl = new HistoriaLokalizacji();
            // Each save takes the previous count from the location's latest entry: the first goes
            // from null to 7, the second from 7 to 4.
            Assert.True(hl.SaveHistoryOfArticlesLocalization(96001, 96001, 96001, 96001, 7m, 96001));
            Assert.True(hl.SaveHistoryOfArticlesLocalization(96001, 96001, 96001, 96001, 4m, 96001));
            var counts = hl.GetListOfArticleCountChanges(96001, 961).OrderBy(x => x.NowaIlosc).ToList();
            Assert.Equal(2, counts.Count);
            Assert.Equal(7m, counts[0].PoprzedniaIlosc); // 7 -> 4
            Assert.Null(counts[1].PoprzedniaIlosc);      // first entry: null -> 7
            Assert.False(hl.SaveHistoryOfArticlesLocalization(96001, 96001, 0, 96001, 1m, 96001)); // no user: nothing written

            // no move history yet: a seed row is written and then copied with the new default
            using (var conn = new SVDBManager().GetConnectionPostG())
                Assert.True(hl.SaveNewDefaultLocalizationInHistory(conn, 96002, 96001, 96001));
            // The seed row and its copy both point at 96002 as the new location with a default
            // set, but only one row has 96002 as the default.
            Assert.Equal(2, Db.Scalar<int>("select count(*) from historia_lokalizacji_artykulu where magazyn_id = 96001 and nowa_lokalizacja_id = 96002 and lokalizacja_domyslna_id is not null"));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from historia_lokalizacji_artykulu where magazyn_id = 96001 and lokalizacja_domyslna_id = 96002"));
            // A null connection with location 0 gives false.
            Assert.False(hl.SaveNewDefaultLocalizationInHistory(null, 0, 96001, 96001));
            // Status values map to two-letter codes; "ZB" is what LocationTests finds in the
            // status column after a terminal missing-stock report.
            Assert.Equal("ZB", hl.DecodeStatus(LocationHistoryStatus.ReportMissingByTerminal));
            Assert.Equal("AA", hl.DecodeStatus(LocationHistoryStatus.Default));
        }
    }
}
