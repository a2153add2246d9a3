using System;
using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Magazyn;
using SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks;
using SelroTro.Ogolne.Abstractions.Sprzedaz.Enums;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Exceptions.Sprzedaz.ZrodlaSprzedazy;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Job "Link sale lines to goods-receipt lines": receipts 96101 ('P') / 96102 ('4') / issue 96103, lines 96101..96105, article 96101.
    public class SourceOfSaleTests
    {
        [Fact]
        public void LinkToDelivery_LocksFreeStockReadsSourceAndUnlinks()
        {
            Db.Article(96101, 964, 10);
            Db.Exec("delete from pozycja_blokada_zdarzenie where poz_blokujaca_id between 96101 and 96105; delete from wydanie_wz_poz_term_skan where poz_id between 96101 and 96105");
            Db.Exec("delete from pozycja where poz_id between 96101 and 96105; delete from dokument_mag where dokmag_id between 96101 and 96103");
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, data_wystawienia) values (96101, 'PZ/96101', 'P', 'O', now()), (96102, 'FW/96102', '4', 'O', now()), (96103, 'WZ/96103', 'W', 'O', now())");
            Db.Exec(@"insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, status) values
                (96101, 96101, 96101, 10, 5, 2, 'O'), (96102, 96102, 96101, 3, 3, 0, 'O'), (96103, 96103, 96101, 2, 0, 0, 'O'), (96104, 96103, 96101, 9, 0, 0, 'O')");
            using (var c = new SVMagazyn().GetConnectionPostG())
            {
                var locks = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(96101), c);
                var repo = new ZrodloSprzedazyPozycjiRepozytorium(c, new SVPozycje(), locks, new LockReleaseService(locks, locks));
                Assert.Equal(RodzajZrodlaSprzedazy.DostawaZDostawcy, repo.ZwrocRodzajZrodlaSprzedazy(96101));
                Assert.Equal(RodzajZrodlaSprzedazy.DostawaSluzbowa, repo.ZwrocRodzajZrodlaSprzedazy(96102));
                Assert.Throws<InvalidOperationException>(() => repo.ZwrocRodzajZrodlaSprzedazy(96103));

                repo.PowiazPozycjeZDostawa(96103, 2, 96101);
                Assert.Equal(2m, Db.Scalar<decimal>("select sum(blokada_zmiana) from pozycja_blokada_zdarzenie where poz_blokujaca_id = 96103 and poz_blokowana_id = 96101"));
                var src = repo.ZwrocZrodloSprzedazyPozycji(96103);
                Assert.Equal("96101|PZ/96101|P", src.poz_id_pz + "|" + src.dokument_dostawy_numer + "|" + src.dokument_dostawy_rodzaj);
                Assert.Equal("PZ/96101", repo.ZwrocNumerDokumentuZrodlaSprzedazyPozycji(96103));
                Assert.Null(repo.ZwrocNumerDokumentuZrodlaSprzedazyPozycji(96104));

                var ex = Assert.Throws<InvalidOperationException>(() => repo.PowiazPozycjeZDostawa(96104, 9, 96101)); // only 3 free
                Assert.IsType<QunatityOnSupplyDocumentNotSufficientException>(ex.InnerException);
                Assert.Null(Db.Scalar<int?>("select poz_id_pz from pozycja where poz_id = 96104"));

                repo.AnulujPowiazaniePozycjiZDostawa(96103, 2);
                Assert.Null(Db.Scalar<int?>("select poz_id_pz from pozycja where poz_id = 96103"));
                Assert.Equal(0m, Db.Scalar<decimal>("select sum(blokada_zmiana) from pozycja_blokada_zdarzenie where poz_blokujaca_id = 96103"));
            }
        }
    }
}
