/*
 * Exercises the repository that ties sale lines to goods-receipt lines. The first test locks free
 * receipt stock for an issue line, reads the source back, rejects a request larger than what is
 * free, and then releases the link. The later tests let AssignSourceOfSale pick receipts oldest
 * first and store the quantity-weighted purchase price. Each test builds the repository on one
 * open connection shared with the lock repository and the release service, so every call inside
 * the using block runs in the same session.
 */
using System;
using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Magazyn;
using SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks;
using SelroTro.Ogolne.Abstractions.Sprzedaz.Enums;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Exceptions.Sprzedaz.ZrodlaSprzedazy;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Link sale lines to goods-receipt lines: receipts 96101 ('P') / 96102 ('4') / issue 96103, lines 96101..96105, article 96101.
    public class SourceOfSaleTests
    {
        [Fact]
        public void LinkToDelivery_LocksFreeStockReadsSourceAndUnlinks()
        {
            Db.Article(96101, 964, 10);
            // Lock events and scan rows refer to lines, so they are deleted before the lines and
            // headers.
            Db.Exec("delete from pozycja_blokada_zdarzenie where poz_blokujaca_id between 96101 and 96105; delete from wydanie_wz_poz_term_skan where poz_id between 96101 and 96105");
            Db.Exec("delete from pozycja where poz_id between 96101 and 96105; delete from dokument_mag where dokmag_id between 96101 and 96103");
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, data_wystawienia) values (96101, 'PZ/96101', 'P', 'O', now()), (96102, 'FW/96102', '4', 'O', now()), (96103, 'WZ/96103', 'W', 'O', now())");
            Db.Exec(@"insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, status) values
                (96101, 96101, 96101, 10, 5, 2, 'O'), (96102, 96102, 96101, 3, 3, 0, 'O'), (96103, 96103, 96101, 2, 0, 0, 'O'), (96104, 96103, 96101, 9, 0, 0, 'O')");
            using (var c = new SVMagazyn().GetConnectionPostG())
            {
                var locks = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(96101), c);
                var repo = new ZrodloSprzedazyPozycjiRepozytorium(c, new SVPozycje(), locks, new LockReleaseService(locks, locks));
                // The source kind follows the receipt's document kind: 'P' maps to
                // DostawaZDostawcy, '4' to DostawaSluzbowa, and an issue line is rejected.
                Assert.Equal(RodzajZrodlaSprzedazy.DostawaZDostawcy, repo.ZwrocRodzajZrodlaSprzedazy(96101));
                Assert.Equal(RodzajZrodlaSprzedazy.DostawaSluzbowa, repo.ZwrocRodzajZrodlaSprzedazy(96102));
                Assert.Throws<InvalidOperationException>(() => repo.ZwrocRodzajZrodlaSprzedazy(96103));

                // Linking 2 pieces records a lock change of 2 between the issue line and the
                // receipt line.
                repo.PowiazPozycjeZDostawa(96103, 2, 96101);
                Assert.Equal(2m, Db.Scalar<decimal>("select sum(blokada_zmiana) from pozycja_blokada_zdarzenie where poz_blokujaca_id = 96103 and poz_blokowana_id = 96101"));
                var src = repo.ZwrocZrodloSprzedazyPozycji(96103);
                Assert.Equal("96101|PZ/96101|P", src.poz_id_pz + "|" + src.dokument_dostawy_numer + "|" + src.dokument_dostawy_rodzaj);
                Assert.Equal("PZ/96101", repo.ZwrocNumerDokumentuZrodlaSprzedazyPozycji(96103));
                // A line with no linked receipt returns null.
                Assert.Null(repo.ZwrocNumerDokumentuZrodlaSprzedazyPozycji(96104));

                // The specific shortage exception arrives wrapped in InvalidOperationException.
                var ex = Assert.Throws<InvalidOperationException>(() => repo.PowiazPozycjeZDostawa(96104, 9, 96101)); // only 3 free
                Assert.IsType<QunatityOnSupplyDocumentNotSufficientException>(ex.InnerException);
                // The failed link leaves poz_id_pz unset.
                Assert.Null(Db.Scalar<int?>("select poz_id_pz from pozycja where poz_id = 96104"));

                // Cancelling with the same quantity clears the receipt reference and brings the
                // summed lock change back to 0.
                repo.AnulujPowiazaniePozycjiZDostawa(96103, 2);
                Assert.Null(Db.Scalar<int?>("select poz_id_pz from pozycja where poz_id = 96103"));
                Assert.Equal(0m, Db.Scalar<decimal>("select sum(blokada_zmiana) from pozycja_blokada_zdarzenie where poz_blokujaca_id = 96103"));
            }
        }

        // FIFO over receipts 96111 (2 @ 10, older) and 96112 (5 @ 20); 96113 is a 'P' flagged 4096 and is skipped. Sale line 96114, article 96111.
        [Fact]
        public void AssignSourceOfSale_TakesOldestReceiptsFirstAndStoresWeightedPrice()
        {
            // Article 96112 has no receipts, so its sale falls back to the base price of 7.5.
            Db.Article(96111, 964, 7);
            Db.Article(96112, 964, 0);
            Db.Exec("update artykul set cena_bazowa = 7.5 where art_id = 96112");
            // Source rows refer to lines, so they are deleted first.
            Db.Exec("delete from pozycja_zrodlo where poz_id between 96111 and 96116 or pz_id between 96111 and 96116");
            Db.Exec("delete from pozycja where poz_id between 96111 and 96116; delete from dokument_mag where dokmag_id between 96111 and 96114");
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, kurs, znacznik_mag, data_wystawienia) values (96111, 'PZ/96111', 'P', 'O', 1, 0, '2025-01-01'),
                (96112, 'PZ/96112', 'P', 'O', 1, 0, '2025-01-02'), (96113, 'PZ/96113', 'P', 'O', 1, 4096, '2024-12-01'), (96114, 'WZ/96114', 'W', 'O', 1, 0, '2025-01-03')");
            Db.Exec(@"insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, cena, status, nr_magazynu_poz) values
                (96111, 96111, 96111, 2, 2, 0, 10, 'O', 964), (96112, 96112, 96111, 5, 5, 0, 20, 'O', 964), (96113, 96113, 96111, 5, 5, 0, 99, 'O', 964),
                (96114, 96114, 96111, 5, 0, 0, 30, 'O', 964), (96115, 96114, 96112, 1, 0, 0, 30, 'O', 964)");
            using (var c = new SVMagazyn().GetConnectionPostG())
            {
                var locks = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(96101), c);
                var repo = new ZrodloSprzedazyPozycjiRepozytorium(c, new SVPozycje(), locks, new LockReleaseService(locks, locks));
                // The sale of 5 takes both pieces of the older receipt, then 3 from the newer one.
                repo.AssignSourceOfSale(964, 96111, 96114, 5, 0, 0, 0, 0, 0, new[] { DocumentType.DOSTAWCA_REGULARNA });
                repo.AssignSourceOfSale(964, 96112, 96115, 1, 0, 0, 0, 0, 0, new[] { DocumentType.DOSTAWCA_REGULARNA });   // no receipt: base price
            }
            Assert.Equal("96111:2,96112:3", Db.Scalar<string>("select string_agg(pz_id || ':' || trim_scale(ilosc), ',' order by pz_id) from pozycja_zrodlo where poz_id = 96114"));
            // Receipt stock becomes 2 - 2 = 0 and 5 - 3 = 2, while the skipped 96113 keeps its 5.
            Assert.Equal("0,2,5", Db.Scalar<string>("select string_agg(trim_scale(ilosc_na_stanie)::text, ',' order by poz_id) from pozycja where poz_id between 96111 and 96113"));
            // The weighted price is (2 × 10 + 3 × 20) / 5 = 80 / 5 = 16.
            Assert.Equal("16|7.5", Db.Scalar<string>("select string_agg(trim_scale(srednia_cena_zakupu)::text, '|' order by poz_id) from pozycja where poz_id in (96114, 96115)"));
        }

        // Receipt 96117 (older) has 3 on stock with 2 locked by other sales, receipt 96118 has 5 free. Sale line 96119, article 96117.
        [Fact]
        public void AssignSourceOfSale_TakesOnlyTheUnlockedPartOfAReceipt()
        {
            Db.Article(96117, 964, 8);
            Db.Exec("delete from pozycja_zrodlo where poz_id between 96117 and 96119 or pz_id between 96117 and 96119");
            Db.Exec("delete from pozycja where poz_id between 96117 and 96119; delete from dokument_mag where dokmag_id between 96117 and 96119");
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, kurs, znacznik_mag, data_wystawienia) values (96117, 'PZ/96117', 'P', 'O', 1, 0, '2025-01-01'),
                (96118, 'PZ/96118', 'P', 'O', 1, 0, '2025-01-02'), (96119, 'WZ/96119', 'W', 'O', 1, 0, '2025-01-03')");
            // Receipt 96117 has 3 on stock minus 2 locked, leaving 1 free.
            Db.Exec(@"insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, cena, status, nr_magazynu_poz) values
                (96117, 96117, 96117, 3, 3, 2, 10, 'O', 964), (96118, 96118, 96117, 5, 5, 0, 20, 'O', 964), (96119, 96119, 96117, 5, 0, 0, 30, 'O', 964)");
            using (var c = new SVMagazyn().GetConnectionPostG())
            {
                var locks = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(96101), c);
                var repo = new ZrodloSprzedazyPozycjiRepozytorium(c, new SVPozycje(), locks, new LockReleaseService(locks, locks));
                repo.AssignSourceOfSale(964, 96117, 96119, 5, 0, 0, 0, 0, 0, new[] { DocumentType.DOSTAWCA_REGULARNA });
            }
            // Only the free 1 comes from the older receipt; the other 4 come from the newer one.
            Assert.Equal("96117:1,96118:4", Db.Scalar<string>("select string_agg(pz_id || ':' || trim_scale(ilosc), ',' order by pz_id) from pozycja_zrodlo where poz_id = 96119"));
        }
    }
}
