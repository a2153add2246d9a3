/*
 * Covers SVMagazyn's location dictionary, article-location links, terminal and desktop lookups,
 * placing, moving and counting stock, plus the one-time move of old location names in SVInne.
 * Prepare rebuilds branch 96 with warehouse 964 and deletes all of that warehouse's locations. It
 * then creates two plain locations and four flagged lada, komis, zwroty and zwrot_tymcz, three
 * articles, and makes 96052 the regeneracja_id of 96051. The tests check results through
 * SVMagazyn's readers or with SQL on mag_lokalizacja, magazyn and the two history tables.
 */
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // "Storage-location dictionary and article-location links", "Location lookups", "Put stock on a location, move it, or set a count".
    // Branch 96, warehouse 964, locations 96051..96056, articles 96051..96053 (96052 is the regenerated twin of 96051), user 96051.
    public class LocationTests
    {
        static void Prepare()
        {
            Db.Branch(96, 964);
            Db.User(96051, "Lokalizator");
            Db.Exec("delete from historia_lokalizacji_artykulu where magazyn_id between 96051 and 96053; delete from historia_stanu_lokalizacji_artykulu where magazyn_id between 96051 and 96053");
            // Every location of warehouse 964 is removed, not only the test ids, so the flag
            // checks see just the locations created here.
            Db.Exec("delete from s_lokalizacja where nr_magazynu = 964");
            Db.Location(96051, 964, "A-01");
            Db.Location(96052, 964, "A-02");
            Db.Location(96053, 964, "LADA", "lada = 'T'");
            Db.Location(96054, 964, "KOMIS", "komis = 'T'");
            Db.Location(96055, 964, "ZWROTY", "zwroty = 'T'");
            Db.Location(96056, 964, "ZWR-TMP", "zwrot_tymcz = 'T'");
            Db.Article(96051, 964, 10);
            Db.Article(96052, 964, 0);
            Db.Article(96053, 964, 0);
            Db.Exec("update artykul set regeneracja_id = 96052 where art_id = 96051");
        }

        [Fact]
        public void Dictionary_NewLocationWithBarcodeLinksDefaultAndRemoval()
        {
            Prepare();
            var sv = new SVMagazyn();
            // For a new location created with true, the barcode is the id padded to 12 zeros plus
            // one check digit; id 7 gives "000000000007" followed by ZwrocSumeKontrolna of that.
            int id = sv.ZapiszLokalizacje("W6-NOWA", 964, true);
            string kod = Db.Scalar<string>("select kod_kreskowy from s_lokalizacja where lokalizacja_id = :id", new { id });
            Assert.Equal(13, kod.Length);
            Assert.StartsWith(id.ToString().PadLeft(12, '0'), kod);
            Assert.Equal(sv.ZwrocSumeKontrolna(id.ToString().PadLeft(12, (char)48)), kod.Substring(12));
            // The barcode lookup is scoped to the warehouse: the same code under 965 gives -1.
            Assert.Equal(id, sv.ZwrocLokalizacjaIdNaPodstawieKodu(kod, 964));
            Assert.Equal(-1, sv.ZwrocLokalizacjaIdNaPodstawieKodu(kod, 965));

            // first link is the default and its name goes to magazyn.lokalizacja, also for the regenerated twin
            Assert.True(sv.DodajLokalizacjaDoArtykulu(96051, 96051, 96051, 4, 96051));
            // A second link is not the default; repeating it still returns true and adds no row,
            // so the count stays at 2.
            Assert.True(sv.DodajLokalizacjaDoArtykulu(96051, 96052, 96051, 0, 96051));
            Assert.True(sv.DodajLokalizacjaDoArtykulu(96051, 96052, 96051, 0, 96051)); // already linked
            Assert.Equal("A-01|A-01", Db.Scalar<string>("select string_agg(lokalizacja, '|' order by mag_id) from magazyn where mag_id in (96051, 96052)"));
            Assert.Equal(2, sv.ZwrocIleLokalizacji(96051, 964));
            // Replace trims the stock's ".0000", so 4.0000 compares as "4".
            Assert.Equal(new[] { "96051|A-01|A-01|1|4|N|T", "96052|A-02|A-02|1|0|N|N" }, sv.ZwrocLokalizacjeArtykulu(96051).Select(x => x.Replace(".0000", "")).OrderBy(x => x));

            // Moving the default flag to 96052 also copies A-02 into magazyn.lokalizacja.
            sv.UstawLokalizacjeJakoDomyslna(96051, 96052, 96051);
            Assert.Equal("96052", Db.Scalar<string>("select string_agg(lokalizacja_id::text, ',') from mag_lokalizacja where mag_id = 96051 and domyslna = 'T'"));
            Assert.Equal("A-02", Db.Scalar<string>("select lokalizacja from magazyn where mag_id = 96051"));

            Assert.True(sv.UsunPowiazanieZLokalizacja(96051, 96051)); // not the default: name stays
            Assert.Equal("A-02", Db.Scalar<string>("select lokalizacja from magazyn where mag_id = 96051"));
            Assert.True(sv.UsunPowiazanieZLokalizacja(96051, 96052)); // the default: name cleared
            Assert.Equal("", Db.Scalar<string>("select lokalizacja from magazyn where mag_id = 96051"));

            // Expected true while another location of the warehouse carries the flag, and false
            // when the only flagged one is the location passed in; zwroty works the same way.
            Assert.True(sv.SprawdzCzyZdefiniowanoJuzLade(964, id));
            Assert.False(sv.SprawdzCzyZdefiniowanoJuzLade(964, 96053));
            Assert.True(sv.SprawdzCzyZdefiniowanoJuzZwroty(964, 96051));
            Assert.False(sv.SprawdzCzyZdefiniowanoJuzZwroty(964, 96055));
            Assert.True(sv.CheckIfReturnStoreHouseIsDefined(964, 96051));
            // The new location created above is deleted again.
            Assert.True(sv.UsunLokalizacje(id));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from s_lokalizacja where lokalizacja_id = :id", new { id }));
        }

        [Fact]
        public void Lookups_TerminalAndDesktopViewsOfLocations()
        {
            Prepare();
            // Article 96051 gets 3 on A-01, 0 on A-02, 2 on the lada location and 5 on the komis
            // location.
            Db.Exec(@"insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna) values
                (96051, 96051, 96051, 3, 'N'), (96052, 96051, 96051, 0, 'T'), (96053, 96051, 96051, 2, 'T'), (96054, 96051, 96051, 5, 'N')");
            // Clearing the lada location's default leaves A-02 as the only default.
            Db.Exec("update mag_lokalizacja set domyslna = 'N' where lokalizacja_id = 96053");
            var sv = new SVMagazyn();

            var term = sv.ZwrocLokalizacjeArtykuluTerminal(96051).OrderBy(l => l.LokalizacjaId).ToArray();
            Assert.Equal(new[] { 96051, 96052, 96053, 96054 }, term.Select(l => l.LokalizacjaId));
            Assert.True(term[1].Domyslna);
            Assert.True(term[2].Lada);
            Assert.True(term[3].Komis);
            // The WZ view lists the same four locations as the terminal view.
            Assert.Equal(term.Select(l => l.LokalizacjaId), sv.ZwrocLokalizacjeWz(96051).OrderBy(l => l.LokalizacjaId).Select(l => l.LokalizacjaId));
            Assert.Equal(3m, sv.ZwrocDaneLokalizacjiArtykuluTerminal(96051, 96051).StanCalkowity);
            // A location without a link to the article gives null.
            Assert.Null(sv.ZwrocDaneLokalizacjiArtykuluTerminal(96051, 96055));
            // Only the two returns locations hold nothing of 96051.
            Assert.Equal(new[] { 96055, 96056 }, sv.ZwrocLokalizacjeBezTegoTowaru(96051).Select(l => l.LokalizacjaId).OrderBy(x => x));
            Assert.True(sv.ZwrocDaneLokalizacjiTerminal(96054).Komis);

            // target for a move keeps the commission side; on the regular side the default wins
            Assert.Equal(96052, sv.ZwrocLokalizacjeDocelowaArtykuluTerminal(96051, term[0]).LokalizacjaId);
            Assert.Equal(96054, sv.ZwrocLokalizacjeDocelowaArtykuluTerminal(96051, term[3]).LokalizacjaId);

            // 2 is the stock on the lada location, which is no longer the default.
            Assert.Equal(2m, sv.ZwrocStanNaLadzie(96051, 964));
            Assert.False(sv.SprawdzCzyLadaDomyslna(96051, 964));
            var dto = sv.QueryArticleDepotLocations(96051).Single(x => x.DepotLocation.Id == 96054);
            Assert.True(dto.DepotLocation.IsCommission);
            Assert.Equal(5m, dto.Quantity);
            Assert.True(sv.SprawdzCzyArtykulMaLokalizacjeKomisowa(96051));
            // Both chosen locations hold 96051, which comes back once; no locations gives an empty
            // result.
            Assert.Equal(new[] { 96051 }, sv.GetArticlesForSelectedLocalisation(new[] { 96051, 96054 }));
            Assert.Empty(sv.GetArticlesForSelectedLocalisation(new int[0]));

            // stock without any location
            var without = sv.GetAllArticlesWithoutLocalisations(96, "MAG964");
            // 96051 has links, so it is not listed.
            Assert.DoesNotContain(without, x => x.ArticleID == 96051);
            // Article 96053 has stock but no link, so it appears with 7 on stock and 1 on WZ.
            Db.Exec("update magazyn set stan_calkowity = 7, stan_wz = 1 where mag_id = 96053");
            var w = Assert.Single(without = sv.GetAllArticlesWithoutLocalisations(96, "MAG964"), x => x.ArticleID == 96053);
            Assert.Equal(7d, w.WarehouseQty);
            Assert.Equal(1d, w.WZ);
        }

        [Fact]
        public void PutStock_LimitedByReceiptStock_MoveAndSetCountWriteHistory()
        {
            Prepare();
            // regular receipt with 6 on stock
            Db.Exec("delete from pozycja where poz_id = 96051; delete from dokument_mag where dokmag_id = 96051");
            // A receipt in warehouse 964 with one line of 6, all 6 still on stock, caps how much
            // can be placed.
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, nr_magazynu) values (96051, 'PZ/96051', 'P', 'W', 964)");
            Db.Exec("insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, status) values (96051, 96051, 96051, 6, 6, 'O')");
            var sv = new SVMagazyn();

            // The result is the quantity that could not be placed: 4 fits (0 left), then only 2 of
            // the 6 remain for a request of 4 (2 left), and the komis location has no receipt, so
            // all 3 stay unplaced.
            Assert.Equal(0m, sv.AssignArticleLocation(96051, 96051, 4, 96051));
            Assert.Equal(2m, sv.AssignArticleLocation(96052, 96051, 4, 96051));   // only 2 of the 6 left
            Assert.Equal(3m, sv.AssignArticleLocation(96054, 96051, 3, 96051));   // no commission receipt
            Assert.Equal("96051:4:T,96052:2:N", Db.Scalar<string>("select string_agg(lokalizacja_id || ':' || trim_scale(stan_calkowity) || ':' || domyslna, ',' order by lokalizacja_id) from mag_lokalizacja where mag_id = 96051"));
            // Each of the two placements writes one move row.
            Assert.Equal(2, Db.Scalar<int>("select count(*) from historia_lokalizacji_artykulu where magazyn_id = 96051"));

            // move 3 from A-01 to A-02 (no limit on a move), then more than there is
            Assert.Equal(0m, sv.TransferStockBetweenLocations(96051, 96051, 96052, 3, 96051));
            // 4 - 3 = 1 left on A-01 and 2 + 3 = 5 on A-02.
            Assert.Equal("96051:1,96052:5", Db.Scalar<string>("select string_agg(lokalizacja_id || ':' || trim_scale(stan_calkowity), ',' order by lokalizacja_id) from mag_lokalizacja where mag_id = 96051"));
            // Moving 2 when only 1 is there throws and leaves the 1 in place.
            Assert.ThrowsAny<System.Exception>(() => sv.TransferStockBetweenLocations(96051, 96051, 96052, 2, 96051));
            Assert.Equal(1m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where mag_id = 96051 and lokalizacja_id = 96051"));

            // A-02 is counted as 8, then the batch call sets A-01 to 0 with the terminal
            // missing-stock status.
            sv.ZapiszNowyStanLokalizacji(96051, 96052, 8, 96051);
            sv.ZmienStanCalkowityArtykulowDlaLokalizacji(96051, new[] { 96051 }, new[] { 96051 }, new[] { 96051 }, 0, LocationHistoryStatus.ReportMissingByTerminal);
            Assert.Equal("96051:0,96052:8", Db.Scalar<string>("select string_agg(lokalizacja_id || ':' || trim_scale(stan_calkowity), ',' order by lokalizacja_id) from mag_lokalizacja where mag_id = 96051"));
            // The zero count is recorded with status 'ZB' and 1 as the previous quantity.
            Assert.Equal(1, Db.Scalar<int>("select count(*) from historia_stanu_lokalizacji_artykulu where magazyn_id = 96051 and lokalizacja_id = 96051 and status = 'ZB' and nowa_ilosc = 0 and poprzednia_ilosc = 1"));
            Assert.Equal(8m, Db.Scalar<decimal>("select nowa_ilosc from historia_stanu_lokalizacji_artykulu where magazyn_id = 96051 and lokalizacja_id = 96052 order by id desc limit 1"));
        }

        // PrzeniesLokalizacje (SVInne) turns the old magazyn.lokalizacja names of warehouse 968 into dictionary locations; articles 96301..96303.
        [Fact]
        public void OldLocationNames_MovedOnceIntoDictionaryAsDefaultLocations()
        {
            // Migration data lives in its own warehouse 968 so it cannot mix with the 964
            // locations.
            Db.Branch(963, 968);
            Db.Exec("delete from mag_lokalizacja where mag_id between 96301 and 96303; delete from s_lokalizacja where nr_magazynu = 968");
            Db.Article(96301, 968, 5); Db.Article(96302, 968, 3); Db.Article(96303, 968, 1);
            // 96301 gets "R-1" (96301 % 2 = 1), 96302 gets "R-0", 96303 an empty name; every
            // article has 1 on WZ.
            Db.Exec("update magazyn set lokalizacja = case art_id when 96303 then '' else 'R-' || (art_id % 2) end, stan_wz = 1 where art_id between 96301 and 96303");
            var inne = new SVInne();
            Assert.False(inne.SprawdzCzyLokalizacjePrzeniesione(968));
            inne.PrzeniesLokalizacje(968);
            // One dictionary location per distinct non-empty name, with order 1 and every flag
            // 'N'; the empty name creates nothing.
            Assert.Equal("R-0|968|1|N|N|N|N,R-1|968|1|N|N|N|N", Db.Scalar<string>("select string_agg(concat_ws('|', nazwa, nr_magazynu, kolejnosc, komis, lada, zwroty, komis_temp), ',' order by nazwa) from s_lokalizacja where nr_magazynu = 968"));
            // Each link holds total stock minus WZ, 5 - 1 = 4 and 3 - 1 = 2, and is the default.
            Assert.Equal("96301:R-1:4:T,96302:R-0:2:T", Db.Scalar<string>(@"select string_agg(ml.art_id || ':' || l.nazwa || ':' || trim_scale(ml.stan_calkowity) || ':' || ml.domyslna, ',' order by ml.art_id)
                from mag_lokalizacja ml join s_lokalizacja l using (lokalizacja_id) where ml.mag_id between 96301 and 96303"));
            Assert.True(inne.SprawdzCzyLokalizacjePrzeniesione(968));
            inne.PrzeniesLokalizacje(968);   // second run does nothing
            // The second run adds no locations, so there are still two.
            Assert.Equal(2, Db.Scalar<int>("select count(*) from s_lokalizacja where nr_magazynu = 968"));
        }
    }
}
