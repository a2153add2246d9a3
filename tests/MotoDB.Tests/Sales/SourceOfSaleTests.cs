/*
 * Checks how a sale line gets its purchase price, margin and sources from goods-receipt lines.
 * Sources are rows in `pozycja_zrodlo`, and free stock is the `ilosc_na_stanie` column of receipt
 * lines. Every test starts from `Fixture`, which rebuilds receipt 92200 and issue 92210 under ids
 * 92200–92299. Each test then drives `SVPozycje`, `PurchasePriceRepository` or
 * `GoodReceiptEntryLocksRepository` and reads the results back with `Scalar`. Assigning a source
 * lowers the receipt line's free stock, and cutting the sale line gives that stock back. For
 * automatic assignment the tests set `data_modyfikacji` so that 92201 is the oldest receipt line.
 */
using System;
using System.Linq;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Sprzedaz;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Sale lines sourced from goods-receipt lines: purchase price, margin, delivery link and its lock.</summary>
    public class SourceOfSaleTests
    {
        /// <summary>Receipt 92200 ('P', rate 1) with lines 92201 (10.00, 10 in stock) and 92202 (20.00); issue 92210 ('W') with sale line 92210 (5 x 20.00).</summary>
        static void Fixture()
        {
            Base();
            // All sources, lock events, lines and documents in the test id range are deleted
            // first, so each test sees only the fixture. Both receipt lines start with 10 in
            // stock, at prices 10 and 20. The sale line sells 5 at 20. The warehouse FIFO price of
            // 7 is the fallback when no source exists.
            Exec(@"delete from pozycja_zrodlo where poz_id between 92200 and 92299 or pz_id between 92200 and 92299; delete from pozycja_blokada_zdarzenie where poz_blokujaca_id between 92200 and 92299;
                   delete from pozycja where poz_id between 92200 and 92299; delete from dokument_mag where dokmag_id between 92200 and 92299;
                   insert into dokument_mag(dokmag_id, numer, rodzaj, status, kurs, data_wystawienia, nr_magazynu) values (92200, 'PZ/92', 'P', 'Z', 1, '2024-01-02', 92), (92210, 'WZ/92', 'W', 'Z', 1, '2024-02-01', 92);
                   insert into pozycja(poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, cena, status, nr_magazynu_poz) values
                       (92201, 92200, 92001, 10, 10, 10, 'O', 92), (92202, 92200, 92001, 10, 10, 20, 'O', 92), (92210, 92210, 92001, 5, 0, 20, 'O', 92);
                   update magazyn set cena_zakupu_fifo = 7 where art_id = 92001 and nr_magazynu = 92");
        }

        [Fact]
        public void PurchasePriceAndMarginComeFromTheSources()
        {
            Fixture();
            using (var c = SVDBManager.OpenConnection())
            {
                // The repository reads through the connection `c` opened just above.
                var repo = new PurchasePriceRepository(c);
                // No source yet: the FIFO price of the warehouse.
                Assert.Equal(7m, repo.QueryEntryPurchasePrice(92210));
                // Two sources cover the sale's 5 pieces: 2 from the line at 10 and 3 from the line
                // at 20.
                Exec("insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (92210, 92201, 2), (92210, 92202, 3)");
                // 2 x 10 + 3 x 20 = 80 over 5 = 16 a unit; the position price is the total.
                Assert.Equal(16m, repo.QueryEntryPurchasePrice(92210));
                // 2 × 10 + 3 × 20 = 80, the whole line, against 16 for one unit.
                Assert.Equal(80m, repo.QueryPositionPurchasePrice(92210));
            }
            // The margin update runs after the connection is closed. It uses the sale price of 20
            // against the unit purchase price of 16 from the sources just inserted.
            new SVPozycje().AktualizujMarze(92210, null);
            // (20 - 16) / 20 = 20% margin, (20 - 16) / 16 = 25% markup.
            Assert.Equal("20.00|25.00", Scalar<string>("select marza_wz || '|' || narzut_wz from pozycja where poz_id = 92210"));
        }

        [Fact]
        public void LinkToADeliveryLocksItsStockAndCanBeMoved()
        {
            Fixture();
            var sv = new SVPozycje();
            var r = sv.AktualizujPowiazaniePozycjiZDostawaIAktualizujMarze(92210, 92201, 1);
            // On failure, the result's own error text becomes the assertion message.
            Assert.False(r.HasError, r.Error);
            // The link is stored in the sale line's `poz_id_pz` column.
            Assert.Equal(92201, Scalar<int>("select poz_id_pz from pozycja where poz_id = 92210"));
            Assert.Equal(50m, Scalar<decimal>("select marza_wz from pozycja where poz_id = 92210"));
            // Moving the link to 92202 must also move the lock. The lock events of 92201 must net
            // to 0, and those of 92202 must reach the sale's 5.
            sv.AktualizujPowiazaniePozycjiZDostawa(92210, 92202, 1);
            // The lock moved with the link: nothing left on 92201, 5 on 92202.
            Assert.Equal("92201:0.000|92202:5.000", Scalar<string>(@"select string_agg(poz_blokowana_id || ':' || s, '|' order by poz_blokowana_id)
                from (select poz_blokowana_id, sum(blokada_zmiana) s from pozycja_blokada_zdarzenie where poz_blokujaca_id = 92210 group by 1) x"));
            // Not enough free stock on the receipt line: a business error, nothing changes.
            Exec("update pozycja set ilosc_na_stanie = 1 where poz_id = 92201");
            // With only 1 free piece on 92201 against the 5 needed, the move must throw.
            Assert.ThrowsAny<Exception>(() => sv.AktualizujPowiazaniePozycjiZDostawa(92210, 92201, 1));
            // After the failed move, the link still points to 92202.
            Assert.Equal(92202, Scalar<int>("select poz_id_pz from pozycja where poz_id = 92210"));
        }
    
        [Fact]
        public void ActiveLocksSumTheirEventsByType()
        {
            Fixture();
            using (var c = SVDBManager.OpenConnection())
            {
                // The repository is built with a current-user provider for user 1 and the
                // connection `c`.
                var repo = new SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks.GoodReceiptEntryLocksRepository(new SelroTro.Ogolne.Abstractions.Uzytkownik.SimpleCurrentUserProvider(1), c);
                repo.Add(new GoodReceiptEntryLockEventDto { LockSourceEntryId = 92210, LockedGoodReceiptEntryId = 92201, LockedQuantityDiff = 3, EventType = GoodReceiptEntryLockEventType.Lock });
                repo.Add(new GoodReceiptEntryLockEventDto { LockSourceEntryId = 92210, LockedGoodReceiptEntryId = 92201, LockedQuantityDiff = -1, EventType = GoodReceiptEntryLockEventType.Unlock });
                repo.Add(new GoodReceiptEntryLockEventDto { LockSourceEntryId = 92210, LockedGoodReceiptEntryId = 92202, LockedQuantityDiff = 2, EventType = GoodReceiptEntryLockEventType.Lock });
                repo.Add(new GoodReceiptEntryLockEventDto { LockSourceEntryId = 92210, LockedGoodReceiptEntryId = 92202, LockedQuantityDiff = -2, EventType = GoodReceiptEntryLockEventType.Unlock });
                // Without a type filter, events are summed per receipt line. 92202 nets to 0 and
                // is expected to drop out, which leaves exactly one lock.
                var all = repo.QueryActiveLocks(92210).ToList();
                Assert.Equal(92201, all.Single().LockedGoodReceiptEntryId);
                Assert.Equal(2m, all.Single().LockedQuantity);
                // Counting only lock events, both receipt lines are held.
                Assert.Equal(5m, repo.QueryActiveLocks(92210, new[] { GoodReceiptEntryLockEventType.Lock }).Sum(l => l.LockedQuantity));
            }
        }

        [Fact]
        public void UnsourcedLinesOfAnInvoiceTakeTheOldestDeliveryOfTheirWarehouse()
        {
            Fixture();
            // Invoice 92290 gets two lines without `dokmag_id`: 4 of article 92001 and 1 of
            // article 92002. The fixture has receipt lines only for 92001. 92201 is made one day
            // older than 92202.
            Exec(@"delete from pozycja where doksp_id = 92290; insert into pozycja(poz_id, doksp_id, art_id, ilosc, status, nr_magazynu_poz) values
                   (92290, 92290, 92001, 4, 'O', 92), (92291, 92290, 92002, 1, 'O', 92);
                   update pozycja set data_modyfikacji = '2024-01-02' where poz_id = 92201; update pozycja set data_modyfikacji = '2024-01-03' where poz_id = 92202");
            // 92002 has no delivery: it is the one reported; 92001 is sourced from the oldest receipt line.
            var left = new SVPozycje().SprawdzPrzypisanieZrodla(92290);
            // The returned list holds the lines left without a source, here only 92291.
            Assert.Equal(new[] { 92291 }, left.Select(p => p.PositionId).ToArray());
            Assert.Equal("92201:4.000", Scalar<string>("select pz_id || ':' || ilosc from pozycja_zrodlo where poz_id = 92290"));
            // 10 − 4 = 6 left in stock on 92201.
            Assert.Equal(6m, Scalar<decimal>("select ilosc_na_stanie from pozycja where poz_id = 92201"));
        }

        [Fact]
        public void ALineWithPartialSourcesTakesOnlyItsShortfallFromTheOldestReceipt()
        {
            Fixture();
            // The two source rows from 92202 are identical, and both must count: 1 + 1 = 2 of the
            // 4 pieces are already covered.
            Exec(@"delete from pozycja where doksp_id = 92290; insert into pozycja(poz_id, doksp_id, art_id, ilosc, status, nr_magazynu_poz) values (92290, 92290, 92001, 4, 'O', 92);
                   insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (92290, 92202, 1), (92290, 92202, 1);
                   update pozycja set data_modyfikacji = '2024-01-02' where poz_id = 92201; update pozycja set data_modyfikacji = '2024-01-03' where poz_id = 92202");
            // Sources of 1 and 1 leave 2 of the 4 to cover: the oldest receipt gives 2 and keeps 8.
            Assert.Empty(new SVPozycje().SprawdzPrzypisanieZrodla(92290));
            Assert.Equal("92201:2.000", Scalar<string>("select pz_id || ':' || ilosc from pozycja_zrodlo where poz_id = 92290 and pz_id = 92201"));
            // 10 − 2 = 8 left in stock on 92201.
            Assert.Equal(8m, Scalar<decimal>("select ilosc_na_stanie from pozycja where poz_id = 92201"));
        }

        [Fact]
        public void ASaleBeyondTheOldestReceiptTakesFromTheNextOnlyWhatItStillNeeds()
        {
            Fixture();
            const string receipts = "update pozycja set ilosc_na_stanie = 3, data_modyfikacji = '2024-01-02' where poz_id = 92201; update pozycja set ilosc_na_stanie = 10, data_modyfikacji = '2024-01-03' where poz_id = 92202";
            Exec(@"delete from pozycja where doksp_id = 92290; insert into pozycja(poz_id, doksp_id, art_id, ilosc, status, nr_magazynu_poz) values (92290, 92290, 92001, 4, 'O', 92);" + receipts);
            var sv = new SVPozycje();
            // Receipts of 3 and 10, a sale of 4: 3 + 1, and the receipt of 10 keeps 9 (on both entries).
            Assert.Empty(sv.SprawdzPrzypisanieZrodla(92290));
            Exec(receipts);
            // The DTO asks for 4 pieces of article 92001 in store 92. An empty result means
            // nothing was left uncovered.
            Assert.Empty(sv.ZnajdzPrzypisanieZrodla(new System.Collections.Generic.List<SelroTro.MotoDB.Dtos.PositionSourceDto> { new SelroTro.MotoDB.Dtos.PositionSourceDto { PositionId = 92210, ArtId = 92001, Amount = 4, StoreId = 92 } }));
            // Both lines get the same split: all 3 of the older receipt, then the 1 still needed
            // from the next one.
            Assert.Equal("92210:92201:3.000|92210:92202:1.000|92290:92201:3.000|92290:92202:1.000", Scalar<string>("select string_agg(poz_id || ':' || pz_id || ':' || ilosc, '|' order by poz_id, pz_id) from pozycja_zrodlo where poz_id in (92210, 92290)"));
            // After the reset and the second assignment, 92202 keeps 10 − 1 = 9.
            Assert.Equal(9m, Scalar<decimal>("select ilosc_na_stanie from pozycja where poz_id = 92202"));
        }

        [Fact]
        public void SourcesAreListedAndRemovedWhenTheLineIsCut()
        {
            Fixture();
            // The supplier invoice number is what the source listing returns as `NrFaktDostawcy`.
            Exec("update dokument_mag set nr_fakt_dostawcy = 'FV-92' where dokmag_id = 92200");
            var sv = new SVPozycje();
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                sv.ZapiszZrodloSprzedazy(92210, 92201, new DateTime(2024, 1, 2), 2m, 0, 92001, c);
                sv.ZapiszZrodloSprzedazy(92210, 92202, new DateTime(2024, 1, 2), 3m, 0, 92001, c);
            }
            // Writing the sources lowers the stock: 10 − 2 = 8 and 10 − 3 = 7.
            Assert.Equal("8.000|7.000", Scalar<string>("select string_agg(ilosc_na_stanie::text, '|' order by poz_id) from pozycja where poz_id in (92201, 92202)"));
            var src = sv.ZnajdzZrodloSprzedazy(92210);
            // The entries are sorted and formatted with the invariant culture, so the comparison
            // holds regardless of which source is listed first and of the machine's culture.
            Assert.Equal(new[] { "FV-92:2.000", "FV-92:3.000" }, src.Select(z => z.NrFaktDostawcy + ":" + z.Ilosc.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)).OrderBy(x => x).ToArray());
            // The unit price is (2 × 10 + 3 × 20) / 5 = 16.
            Assert.Equal(16m, sv.QueryEntryPurchasePrice(92210));
            // A receipt line reports its own price, 20.
            Assert.Equal(20m, sv.QueryGoodsReceiptEntryPurchasePrice(92202));
            Exec("update pozycja set poz_id_pz = 92202 where poz_id = 92210");
            Assert.Equal(92202, sv.OdczytajPowiazanieZDostawa(92210));
            Assert.Equal("PZ/92", sv.ZwrocNumerDokumentuZrodlaSprzedazyPozycji(92210));
            // Cutting the whole line: the sources go and the receipt lines get their stock back.
            Exec("update pozycja set poz_id_pz = null where poz_id = 92210; update magazyn set stan_wz = 5, stan_calkowity = 20 where art_id = 92001 and nr_magazynu = 92");
            Exec("update pozycja set zrodlo = 'W', docelowo = 'N', nr_stawki_vat = 92, wartosc_vat = 0, uzyt_id = 1, zmieniona_nazwa = '' where poz_id = 92210");
            // A return value of 0 is expected from the update that cuts the whole line.
            Assert.Equal(0, sv.UpdatePozycjiNaWz(92210, 20m, 0m, 0m, 0m, "", 'N', 'N', 1, 0, 92, false, out _));
            // Cutting the line removes both of its source rows.
            Assert.Equal(0, Scalar<int>("select count(*) from pozycja_zrodlo where poz_id = 92210"));
            // The stock is given back: 8 + 2 = 10 and 7 + 3 = 10.
            Assert.Equal("10.000|10.000", Scalar<string>("select string_agg(ilosc_na_stanie::text, '|' order by poz_id) from pozycja where poz_id in (92201, 92202)"));
        }
}
}
