/*
 * Runs xUnit checks of the scanner operations of SVMagazyn and WarehouseReturnsLocalization
 * against a shared database through the Db helper. The areas covered are putting deliveries away,
 * picking and locking goods-issue documents, booking returned quantities, collective delivery
 * scanning, clearing shortages of a checked delivery and resolving scanned article codes. Each
 * test first deletes and re-inserts rows under fixed ids, mostly through Prepare, so those id
 * ranges must stay reserved for these tests. No state is kept in the class. Results are checked
 * both through the returned objects and by reading the affected rows back with SQL aggregates such
 * as string_agg and trim_scale.
 */
using System.Linq;
using SelroTro.MotoCls.Terminal;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Lokalizacje;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // "Put away incoming deliveries (PZD)", "Pick goods-issue (WZ) documents", "Assign a returned quantity to the returns location".
    // Branch 96, warehouse 964, delivery 96071 (lines 96071..96073), goods issues 96075/96076, articles 96071..96072, locations 96071..96074, user 96071.
    public class ScannerTests
    {
        /// <summary>
        /// Rebuilds the common fixture so each test starts from the same rows. It sets up branch 96
        /// with warehouse 964, user "Skaner", four locations, two articles with zero stock and
        /// contractor DOST71 on route T7. It then deletes scan, lock, issue, source and position
        /// rows before the document headers they belong to.
        /// </summary>
        static void Prepare()
        {
            Db.Branch(96, 964);
            Db.User(96071, "Skaner");
            // Every location of warehouse 964 is wiped, not just the fixture ids, so
            // returns-location lookups only ever see the four locations created below.
            Db.Exec("delete from s_lokalizacja where nr_magazynu = 964");
            Db.Location(96071, 964, "R-01");
            Db.Location(96072, 964, "R-02");
            // This is the only location flagged zwroty = 'T'; the returns tests expect returned
            // quantities to land here for a plain WZ document.
            Db.Location(96073, 964, "ZWROTY", "zwroty = 'T'");
            // The returns test expects the '(' document to be booked here instead of ZWROTY.
            Db.Location(96074, 964, "KOMIS", "komis = 'T', zwrot_tymcz = 'T'");
            // The tests query mag_lokalizacja and magazyn with mag_id 96071, and the put-away line
            // reports MagId 96071 for this article.
            Db.Article(96071, 964, 0);
            Db.Article(96072, 964, 0);
            // The route code T7 is what the picking test later reads back as the document's Trasa,
            // and DOST71 is the Skrot shown on the delivery header.
            Db.Exec("delete from kontrahent where kontr_id = 96071; insert into kontrahent (kontr_id, skrot, trasa_kod) values (96071, 'DOST71', 'T7')");
            Db.Exec("delete from dostawa_poz_skanowanie where poz_id between 96071 and 96079; delete from wydanie_wz_poz_term_skan where poz_id between 96071 and 96079");
            Db.Exec("delete from wydanie_wz_blokada where dokmag_id in (96075, 96076); delete from magazyn_wydanie where dokmag_id in (96075, 96076)");
            Db.Exec("delete from pozycja_zrodlo where poz_id between 96071 and 96079; delete from pozycja where poz_id between 96071 and 96079");
            Db.Exec("delete from dokument_sp where doksp_id = 96071; delete from dokument_mag where dokmag_id between 96074 and 96076; delete from dostawa_sprawdzona where doksp_id = 96071");
        }

        [Fact]
        public void DeliveryPutAway_ListsOpenLinesAndSpreadsScanWithSurplusOnLastLine()
        {
            Prepare();
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, status, kontr_id, filia_id, znacznik, nr_fakt_dostawcy, data_wystawienia) values (96071, 'PZD/96071', 'D', 'P', 96071, 96, 256, 'FD-1', '2025-01-02')");
            Db.Exec("insert into pozycja (poz_id, doksp_id, art_id, ilosc, ilosc_w_dostawie, status) values (96071, 96071, 96071, 4, 0, 'O'), (96072, 96071, 96071, 3, 0, 'O'), (96073, 96071, 96072, 2, 2, 'O')");
            var sv = new SVMagazyn();

            var h = Assert.Single(sv.ZwrocDokumentyPzDdoRozlozenia(96), d => d.DokspId == 96071);
            Assert.True(h.Komis);
            Assert.Equal("PZD/96071|DOST71|FD-1", h.Numer + "|" + h.Skrot + "|" + h.NrFakturyDostawcy);
            // The open quantity is summed per article: 4 + 3 = 7 for article 96071, given as a
            // single entry.
            var line = Assert.Single(sv.ZwrocPozycjePzDdoRozlozenia(96071, 964));   // 96072 fully delivered
            Assert.Equal(7m, line.IloscDoZebrania);
            Assert.Equal(96071, line.MagId);

            Assert.True(sv.ZapiszSkanPozycjiDostawy(96071, 96071, 10, 96071, 96071, 96071, 964));
            // The 10 scanned pieces split as 4 for the first line and 6 for the last one. The
            // first line never goes over its ordered 4.
            Assert.Equal("96071:4,96072:6", Db.Scalar<string>("select string_agg(poz_id || ':' || trim_scale(ilosc_w_dostawie), ',' order by poz_id) from pozycja where poz_id in (96071, 96072)"));
            Assert.Equal(10m, Db.Scalar<decimal>("select sum(ilosc) from dostawa_poz_skanowanie where poz_id in (96071, 96072) and lokalizacja_id = 96071"));
            // The whole scan is booked as stock on location 96071 of the article.
            Assert.Equal(10m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where mag_id = 96071 and lokalizacja_id = 96071"));
            // Once both lines are delivered in full, nothing is left to put away.
            Assert.Empty(sv.ZwrocPozycjePzDdoRozlozenia(96071, 964));

            // A row in dostawa_sprawdzona takes the delivery off the list even though its status
            // is unchanged.
            Db.Exec("insert into dostawa_sprawdzona (doksp_id) values (96071)");
            Assert.DoesNotContain(sv.ZwrocDokumentyPzDdoRozlozenia(96), d => d.DokspId == 96071);
        }

        [Fact]
        public void DeliveryPutAway_ScanSkipsLineAlreadyOverDelivered()
        {
            Prepare();
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, status, kontr_id, filia_id, znacznik, nr_fakt_dostawcy, data_wystawienia) values (96071, 'PZD/96071', 'D', 'P', 96071, 96, 0, 'FD-1', '2025-01-02')");
            Db.Exec("insert into pozycja (poz_id, doksp_id, art_id, ilosc, ilosc_w_dostawie, status) values (96071, 96071, 96071, 3, 5, 'O'), (96072, 96071, 96071, 4, 0, 'O')");   // 96071 has an earlier surplus of 2

            Assert.True(new SVMagazyn().ZapiszSkanPozycjiDostawy(96071, 96071, 2, 96071, 96071, 96071, 964));
            Assert.Equal("96071:5,96072:2", Db.Scalar<string>("select string_agg(poz_id || ':' || trim_scale(ilosc_w_dostawie), ',' order by poz_id) from pozycja where poz_id in (96071, 96072)"));
            // Only the line that received quantity gets a scan row; the skipped line gets none.
            Assert.Equal("96072:2", Db.Scalar<string>("select string_agg(poz_id || ':' || trim_scale(ilosc), ',') from dostawa_poz_skanowanie where poz_id in (96071, 96072)"));
        }

        [Fact]
        public void DeliveryPutAway_ShortageDeliveryOverTheShortageFreesOnlyTheShortageForWaitingOrders()
        {
            Prepare();
            // Earlier 'X' documents of this contractor and their lines are removed, and branch 96
            // is pointed at a fresh 'X' numbering series starting at 0. Any 'X' document the scan
            // creates then starts from a known state.
            Db.Exec(@"update magazyn set stan_calkowity = 2, stan_wz = 2 where mag_id = 96071; insert into s_stawka_vat (nr_stawki_vat, procent_vat, oznaczenie) values (96, 23, '23%') on conflict do nothing;
                delete from pozycja where dokmag_id in (select dokmag_id from dokument_mag where kontr_id = 96071 and rodzaj = 'X'); delete from dokument_mag where kontr_id = 96071 and rodzaj = 'X';
                update s_filia set num_id = 96071 where filia_id = 96; delete from dokumenty_numeracja where num_id = 96071;
                insert into dokumenty_numeracja (rodzaj, format, zerowanie, numer, num_id) values ('X', 'X96 {NR}', 'N', 0, 96071)");
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, status, kontr_id, filia_id) values (96071, 'PZQ/96071', 'Q', 'P', 96071, 96)");
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, nr_waluty, kurs) values (96074, 'BR/96074', 'C', 'O', 96071, 96, 964, 1, 1), (96075, 'O/96075', 'O', 'O', 96071, 96, 964, 1, 1)");
            Db.Exec(@"insert into pozycja (poz_id, doksp_id, dokmag_id, art_id, ilosc, ilosc_w_dostawie, cena, nr_stawki_vat, status, docelowo, nr_magazynu_poz, sztywna_cena, rabat_procentowy, znacznik, uzyt_id, data_modyfikacji) values
                (96071, 96071, null, 96071, 5, 0, 10, 96, 'O', 'W', 964, 'N', 0, 0, 96071, now()),
                (96073, null, 96074, 96071, 2, 0, 10, 96, 'O', 'Z', 964, 'N', 0, 0, 96071, now()),
                (96074, null, 96075, 96071, 5, 0, 20, 96, 'O', 'W', 964, 'N', 0, 0, 96071, now())");
            // This source row is what ties the shortage line to the delivery line being scanned,
            // with the shortage quantity of 2.
            Db.Exec("insert into pozycja_zrodlo (poz_id, pz_id, data_pz, ilosc) values (96073, 96071, now(), 2)");

            // 5 arrive against a shortage of 2: the shortage line goes and its 2 pieces, not all 5, serve the waiting order
            Assert.True(new SVMagazyn().ZapiszSkanPozycjiDostawy(96071, 96071, 5, 96071, 96071, 96071, 964), Db.Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from pozycja where poz_id = 96073"));
            // The waiting order line goes from 5 to 3, a difference of exactly the 2 shortage
            // pieces.
            Assert.Equal("3", Db.Scalar<string>("select trim_scale(ilosc)::text from pozycja where poz_id = 96074"));
        }

        [Fact]
        public void DeliveryPutAway_ListsDeliveryWithoutContractor()
        {
            Prepare();
            // Prepare does not clean id 96078, so this test removes its own rows first.
            Db.Exec("delete from dostawa_sprawdzona where doksp_id = 96078; delete from dokument_sp where doksp_id = 96078");
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, status, kontr_id, filia_id, znacznik, nr_fakt_dostawcy, data_wystawienia) values (96078, 'PZD/96078', 'D', 'P', null, 96, 0, 'FD-8', '2025-01-04')");
            Db.Exec("insert into pozycja (poz_id, doksp_id, art_id, ilosc, ilosc_w_dostawie, status) values (96078, 96078, 96071, 1, 0, 'O')");
            var h = Assert.Single(new SVMagazyn().ZwrocDokumentyPzDdoRozlozenia(96), d => d.DokspId == 96078);
            // A delivery with a null kontr_id is still listed; its header reports KontrId 0 and an
            // empty Skrot.
            Assert.Equal("PZD/96078|0|", h.Numer + "|" + h.KontrId + "|" + h.Skrot);
        }

        [Fact]
        public void GoodsIssuePicking_LockListReleaseFromLocation()
        {
            Prepare();
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, trasa_odbior) values (96075, 'WZ/96075', 'W', 'O', 96071, 96, 964, 'T7'), (96076, 'WZ/96076', 'W', 'O', 96071, 96, 964, '')");
            Db.Exec("insert into pozycja (poz_id, dokmag_id, art_id, ilosc, status, znacznik) values (96075, 96075, 96071, 5, 'O', 0), (96076, 96076, 96072, 1, 'O', 2048)");
            Db.Exec("insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna) values (96071, 96071, 96071, 3, 'T'), (96072, 96071, 96071, 9, 'N')");
            var sv = new SVMagazyn();

            // The list is narrowed to the two fixture documents because other documents in the
            // shared database may also be returned.
            var docs = sv.ZwrocDokumentyWzDdoZebrania(96, 964, 96071, 0).Where(d => d.DokmagId >= 96075 && d.DokmagId <= 96076).ToArray();
            Assert.Equal("96075:T7", string.Join(",", docs.Select(d => d.DokmagId + ":" + d.Trasa)));   // counter line (2048) is not picked
            // A null result means the lock was taken.
            Assert.Null(sv.ZalozBlokadaDokumentuWzTerminal(96075, 96071));
            // A second user trying to lock gets back the name of the user holding the lock instead
            // of null.
            Assert.Equal("Skaner", sv.ZalozBlokadaDokumentuWzTerminal(96075, 96072));
            // The list for user 96072 still contains 96075 while user 96071 holds its lock.
            Assert.Contains(sv.ZwrocDokumentyWzDdoZebrania(96, 964, 96072, 1), d => d.DokmagId == 96075);    // with a route
            Assert.DoesNotContain(sv.ZwrocDokumentyWzDdoZebrania(96, 964, 96072, 2), d => d.DokmagId == 96075); // personal pickup only

            var locs = sv.QueryAvailableDepotLocationsForDocument(96075).OrderBy(l => l.LokalizacjaId).ToArray();
            // Both locations holding the article are offered with their full stock, 3 and 9.
            Assert.Equal("96071:3,96072:9", string.Join(",", locs.Select(l => l.LokalizacjaId + ":" + l.IloscDoZebrania.ToString("0"))));
            var entry = Assert.Single(sv.ZwrocPozycjeWzDoZebrania(96075, 96071));
            Assert.Equal(5m, entry.IloscDoZebrania);
            Assert.Equal(3m, entry.StanNaLokalizacji);
            Assert.Equal(96075, Assert.Single(sv.ZwrocPozycjeWzDDoZebrania(96075, 96071, false)).PozId);

            // The first release takes all 3 pieces from location 96071.
            Assert.Equal(3m, sv.PerformDepotReleaseUsingScanner(96075, 96071, 3, 96071, 96071));
            // Worked case: 5 ordered − 3 already scanned = 2, so a request for 4 releases only 2.
            Assert.Equal(2m, sv.PerformDepotReleaseUsingScanner(96075, 96071, 4, 96071, 96072));   // only 2 left on the line
            // After both releases 5 pieces are scanned. Location 96071 drops 3 − 3 = 0 and
            // location 96072 drops 9 − 2 = 7.
            Assert.Equal("5|0|7", Db.Scalar<string>("select trim_scale(p.ilosc_zeskanowana) || '|' || (select trim_scale(stan_calkowity) from mag_lokalizacja where mag_id = 96071 and lokalizacja_id = 96071) || '|' || (select trim_scale(stan_calkowity) from mag_lokalizacja where mag_id = 96071 and lokalizacja_id = 96072) from pozycja p where poz_id = 96075"));
            // Each release writes its own scan row.
            Assert.Equal(2, Db.Scalar<int>("select count(*) from wydanie_wz_poz_term_skan where poz_id = 96075"));
            // With the line fully scanned, a further release throws instead of returning 0.
            Assert.ThrowsAny<System.Exception>(() => sv.PerformDepotReleaseUsingScanner(96075, 96071, 1, 96071, 96072));

            sv.ZdejmijBlokadaDokumentuWzTerminal(96075);
            // After the lock is removed, another user can take it.
            Assert.Null(sv.ZalozBlokadaDokumentuWzTerminal(96075, 96072));
            // OdblokujWZNaTerminal returns 1 here, and no lock row is left for the document.
            Assert.Equal(1, sv.OdblokujWZNaTerminal(96075));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from wydanie_wz_blokada where dokmag_id = 96075"));
        }

        [Fact]
        public void ReturnedQuantity_GoesToReturnsLocationOfStandardOrCommissionDocument()
        {
            Prepare();
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, nr_magazynu) values (96074, 'WZ/96074', 'W', 'O', 964), (96075, 'BK/96075', '(', 'O', 964)");
            Db.Exec("insert into pozycja (poz_id, dokmag_id, art_id, ilosc, status, ilosc_zeskanowana) values (96074, 96074, 96071, 2, 'O', 0), (96075, 96075, 96072, 1, 'O', 1)");
            var ret = new WarehouseReturnsLocalization(false);
            using (var c = new SVMagazyn().GetConnectionPostG())
            {
                var z = ret.UpdateWarehouseReturnsLocalization(new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, 96074), 2, c, 96071);
                // The result carries the article's prefix and index, the quantity just booked and
                // the name of the location used.
                Assert.Equal("W6|I96071|2|ZWROTY", z.Prefiks + "|" + z.Indeks + "|" + z.Ilosc + "|" + z.NazwaLokalizacji);
                ret.UpdateWarehouseReturnsLocalization(new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, 96074), 1, c, 96071);
                // The two calls add up on the returns location: 2 + 1 = 3.
                Assert.Equal(3m, Db.Scalar<decimal>("select stan_calkowity from mag_lokalizacja where mag_id = 96071 and lokalizacja_id = 96073"));

                Assert.Equal("KOMIS", ret.UpdateWarehouseReturnsLocalization(new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, 96075), 1, c, 96071).NazwaLokalizacji);
                Assert.Null(new WarehouseReturnsLocalization(true).UpdateWarehouseReturnsLocalization(new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, 96074), 1, c, 96071)); // not scanned
                // With obsluga_terminali set to 'N' for the warehouse, the same call that booked
                // quantity before now returns null.
                Db.Exec("update s_magazyn set obsluga_terminali = 'N' where nr_magazynu = 964");
                Assert.Null(ret.UpdateWarehouseReturnsLocalization(new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, 96074), 1, c, 96071));
            }
        }

        [Fact]
        public void ReturnedQuantity_SkipsUnknownLinkAndIsNotBookedWithoutReturnsLocation()
        {
            Prepare();
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, nr_magazynu) values (96074, 'WZ/96074', 'W', 'O', 964)");
            Db.Exec("insert into pozycja (poz_id, dokmag_id, art_id, ilosc, status, ilosc_zeskanowana) values (96074, 96074, 96071, 2, 'O', 0)");
            // article linked to a location id missing from the warehouse's dictionary
            Db.Exec("delete from s_lokalizacja where lokalizacja_id = 96078; delete from mag_lokalizacja where lokalizacja_id = 96078; insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna) values (96078, 96071, 96071, 0, 'N')");
            var ret = new WarehouseReturnsLocalization(false);
            using (var c = new SVMagazyn().GetConnectionPostG())
            {
                Assert.Equal("ZWROTY", ret.UpdateWarehouseReturnsLocalization(new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, 96074), 1, c, 96071).NazwaLokalizacji);

                Db.Exec("delete from s_lokalizacja where lokalizacja_id = 96073");   // no returns location left in the warehouse
                Assert.Null(ret.UpdateWarehouseReturnsLocalization(new PositionDataSource(ZrodloDanychPozycji.PozycjaArtykulu, 96074), 1, c, 96071));
            }
            // Prepare only clears locations of warehouse 964 in s_lokalizacja, so the orphan link
            // in mag_lokalizacja is removed here.
            Db.Exec("delete from mag_lokalizacja where lokalizacja_id = 96078");
        }

        [Fact]
        public void CollectiveDeliveryScanning_ListsQueuedDeliveriesAndFindsHeaderByBarcode()
        {
            Prepare();
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, status, kontr_id, filia_id, znacznik, nr_fakt_dostawcy, data_wystawienia) values (96071, 'PZD/96071', 'D', 'C', 96071, 96, 0, 'FD-2', '2025-01-03')");
            Db.Exec("insert into pozycja (poz_id, doksp_id, art_id, ilosc, ilosc_w_dostawie, status) values (96071, 96071, 96071, 4, 1, 'O'), (96072, 96071, 96071, 2, 0, 'O')");
            // All barcodes of the article are cleared so the lookups below can only match the two
            // codes inserted next.
            Db.Exec("delete from zbiorcze_skanowanie_dostaw where dostid = 96071; delete from artykul_kodkreskowy where art_id = 96071");
            Db.Exec("insert into artykul_kodkreskowy (art_id, kod_kreskowy, typ) values (96071, '5900096071', 'EAN'), (96071, '96071X', 'MP')");
            var sv = new SVMagazyn();
            // Without a row in zbiorcze_skanowanie_dostaw the delivery is absent from this
            // listing.
            Assert.DoesNotContain(sv.ZwrocDokumentyPzDdoRozlozeniaTrybZbiorczy(96), d => d.DokspId == 96071);
            // The same barcode that finds the header later gives null while the delivery is not
            // queued.
            Assert.Null(sv.ZwrocNaglowekPzdDokumentuSprzedazy("5900096071", 96));

            Db.Exec("insert into zbiorcze_skanowanie_dostaw (dostid, czyzeskanowana) values (96071, 'N')");
            Assert.Contains(sv.ZwrocDokumentyPzDdoRozlozeniaTrybZbiorczy(96), d => d.DokspId == 96071 && !d.Komis);
            var sum = Assert.Single(sv.ZwrocPozycjePzDdoRozlozeniaTrybZbiorczy(964), p => p.ArtId == 96071);
            // Open quantity summed over both lines: (4 − 1) + (2 − 0) = 5.
            Assert.Equal(5m, sum.IloscDoZebrania);
            // The detailed variant returns each delivery line separately instead of one sum per
            // article.
            Assert.Equal(new[] { 96071, 96072 }, System.Array.FindAll(sv.ZwrocPozycjePzDdoRozlozeniaTrybZbiorczySzczegolowo(964), p => p.ArtId == 96071).Select(p => p.Id).OrderBy(x => x));
            Assert.Equal(96071, sv.ZwrocNaglowekPzdDokumentuSprzedazy("5900096071", 96).DokspId);
            Assert.Equal("PZD/96071", sv.ZwrocNaglowekPzdDokumentuSprzedazy("MP96071X", 96).Numer);   // typed code: marker stripped
            // A code that does not resolve to a stored barcode gives null instead of a header.
            Assert.Null(sv.ZwrocNaglowekPzdDokumentuSprzedazy("PBR96071X", 96));
            Assert.Equal("FD-2", sv.ZwrocNaglowekPzdDokumentuSprzedazyPoArtId(96071, 96).NrFakturyDostawcy);
        }

        // Delivery PZD/96081 (lines 96081/96084 from receipt 96081), its shortage document 96082 ('C', lines 96082/96083 from 96081, 96085 from 96084), article 96081.
        [Fact]
        public void ShortagesOfCheckedDelivery_ZeroLinesRemovedAndEmptyDocumentCancelled()
        {
            Db.Branch(96, 964);
            Db.Exec("delete from s_lokalizacja where nr_magazynu = 964");
            Db.Location(96081, 964, "ZWROTY", "zwroty = 'T'");
            Db.Article(96081, 964, 5);
            // The article's location links are cleared so no earlier test leaves stock on its
            // locations.
            Db.Exec("delete from mag_lokalizacja where mag_id = 96081");
            Db.Exec("delete from pozycja_zrodlo where poz_id between 96081 and 96085 or pz_id between 96081 and 96085; delete from pozycja where poz_id between 96081 and 96085");
            Db.Exec("delete from dokument_sp where doksp_id = 96081; delete from dokument_mag where dokmag_id in (96081, 96082)");
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, status, filia_id, nr_dok_powiazanego) values (96081, 'PZD/96081', 'D', 'P', 96, 'FD81')");
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, nr_magazynu, kurs, kontr_id, nr_dok_powiazanego, data_wystawienia) values (96081, 'PZ/96081', 'P', 'O', 964, 1, 0, 'PZD/96081', now()), (96082, 'BR/96082', 'C', 'O', 964, 1, 0, 'FD81-PZD/96081', now())");
            Db.Exec(@"insert into pozycja (poz_id, doksp_id, dokmag_id, art_id, ilosc, ilosc_w_dostawie, ilosc_na_stanie, cena, status, nr_magazynu_poz) values
                (96081, 96081, 96081, 96081, 5, 3, 3, 10, 'O', 964), (96084, 96081, 96081, 96081, 2, 1, 1, 10, 'O', 964),
                (96082, null, 96082, 96081, 2, 0, 0, 10, 'O', 964), (96083, null, 96082, 96081, 0, 0, 0, 10, 'O', 964)");
            Db.Exec("insert into pozycja_zrodlo (poz_id, pz_id, data_pz, ilosc) values (96082, 96081, now(), 2), (96083, 96081, now(), 1)");
            var sv = new SVMagazyn();
            Assert.True(sv.UsunBrakiDlaPozycjiPrzyjmowanychPodczasSprawdzania(96081, 96071, out var zwroty));
            Assert.Null(zwroty);
            Assert.Equal("96082", Db.Scalar<string>("select string_agg(poz_id::text, ',') from pozycja where dokmag_id = 96082"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from pozycja_zrodlo where poz_id = 96083"));

            // all shortages arrived: every line of the document is cancelled and its delivery line counted as fully delivered
            Db.Exec("update pozycja set ilosc = 0 where poz_id = 96082; insert into pozycja (poz_id, dokmag_id, art_id, ilosc, cena, status, nr_magazynu_poz) values (96085, 96082, 96081, 0, 10, 'O', 964)");
            Db.Exec("insert into pozycja_zrodlo (poz_id, pz_id, data_pz, ilosc) values (96085, 96084, now(), 1)");
            Assert.True(sv.UsunBrakiDlaPozycjiPrzyjmowanychPodczasSprawdzania(96081, 96071, out zwroty));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from pozycja where dokmag_id = 96082"));
            Assert.Equal("5,2", Db.Scalar<string>("select string_agg(trim_scale(ilosc_w_dostawie)::text, ',' order by poz_id) from pozycja where poz_id in (96081, 96084)"));
            // This pass produces a returns array of 2 entries, where the first pass produced none.
            Assert.Equal(2, zwroty.Length);
        }

        // A scanned article code (bare barcode or with its type in front) gives "prefix|index"; an unknown code gives "|". Article 96079.
        [Fact]
        public void ScannedArticleCode_ResolvesToPrefixAndIndex()
        {
            Db.Article(96079, 964, 0);
            // Codes are also deleted by value, so no other article in the database owns either
            // barcode.
            Db.Exec("delete from artykul_kodkreskowy where art_id = 96079 or kod_kreskowy in ('5909600079', '96079MP'); insert into artykul_kodkreskowy (art_id, kod_kreskowy, typ) values (96079, '5909600079', 'EAN'), (96079, '96079MP', 'MP')");
            using (var c = new SVMagazyn().GetConnectionPostG())
            {
                var sv = new SVMagazyn();
                // A bare EAN resolves straight to the article's prefix and index.
                Assert.Equal("W6|I96079", sv.WeryfikujKodArtykulu("5909600079", c));
                // With the type MP in front, the remaining "96079MP" matches the stored MP code.
                Assert.Equal("W6|I96079", sv.WeryfikujKodArtykulu("MP96079MP", c));
                // An unknown code still returns the separator, with both parts empty.
                Assert.Equal("|", sv.WeryfikujKodArtykulu("NIEMA-96079", c));
            }
        }
    }
}
