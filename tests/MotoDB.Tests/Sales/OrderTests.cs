/*
 * Tests supplier purchase orders through SVZamowienie, with article 92001 and 92002 in warehouse
 * 92 of branch 92. NewOrder clears earlier orders and creates a fresh one, and each test then adds
 * lines or supplier data and checks the order's stored value and the warehouse's stan_zamawiany
 * and stan_zamowiony counters. Other tests cover cancelling undelivered rests, min/max reorder
 * proposals, online supplier settings, order lists, edit locks and supplier answers. All state is
 * shared through database rows, so every test starts from NewOrder or its own deletes.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Orders.Factories;
using SelroTro.MotoDB.Orders.Models;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Purchase orders to suppliers (zamowienie / pozycja_zamowienia) and the on-order stock they keep.</summary>
    public class OrderTests
    {
        /// <summary>
        /// Deleting every order of branch 92 and its article lines leaves exactly one order after
        /// the save, which the count and single-row assertions rely on. The 'E' numbering row is
        /// inserted only if missing and gives numbers starting with ZAM/.
        /// </summary>
        static int NewOrder(SVZamowienie sv, out string numer)
        {
            Base();
            Exec(@"delete from pozycja_zamowienia where art_id between 92001 and 92009; delete from zamowienie where filia_id = 92;
                   insert into dokumenty_numeracja(rodzaj, numer, format, num_id, zerowanie) select 'E', 0, 'ZAM/{NR}', 0, 'N'
                       where not exists (select 1 from dokumenty_numeracja where rodzaj = 'E' and num_id = 0)");
            return sv.ZapiszZamowienia(92001, DateTime.Today, 1, "g92", 0, 92, false, 0, out numer);
        }

        [Fact]
        public void OrderLinesKeepOrderValueAndOnOrderStock()
        {
            var sv = new SVZamowienie();
            int zam = NewOrder(sv, out var numer);
            // A non-positive id means the save failed. The newest log_bledow entry is then shown.
            Assert.True(zam > 0, Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            Assert.StartsWith("ZAM/", numer);
            Assert.True(sv.ZapiszPozycjeZamowienia(92001, 92, zam, 3m, 10m, 1, null, 1, "u", -1));
            Assert.True(sv.ZapiszPozycjeZamowienia(92002, 92, zam, 2m, 5m, 1, null, 1, "", -1));
            // 3 x 10 + 2 x 5 = 40.
            Assert.Equal(40m, Scalar<decimal>("select wartosc from zamowienie where zam_id = :zam", new { zam }));
            // Status 1 lines count as "being ordered" for the branch's main warehouse.
            Assert.Equal(3m, Scalar<decimal>("select stan_zamawiany from magazyn where art_id = 92001 and nr_magazynu = 92"));
            DataTable poz = sv.ZwrocPozycjeZamowienia(zam);
            Assert.Equal(2, poz.Rows.Count);
            // The line id is found by article, since the table's row order is not assumed.
            int pozId = (int)poz.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["art_id"]) == 92001)["id"];
            // Confirmed as ordered (status 0): on order counts both; ordered counts the confirmed, undelivered part.
            sv.AktualizujStatusPozycji(pozId, 92001, 92, 0);
            Assert.True(sv.EdytujPozycjeZamowienia(92001, 92, pozId, zam, 3m, 3m, 0, "u2"));
            var m = Scalar<string>("select stan_zamawiany || '/' || stan_zamowiony from magazyn where art_id = 92001 and nr_magazynu = 92");
            // Editing with 3 ordered and status 0 makes both counters 3.
            Assert.Equal("3.0000/3.0000", m);
            Assert.True(sv.UsunPozycjeZamowienia(92002, 92, (int)poz.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["art_id"]) == 92002)["id"], zam, 2m, 5m));
            // Removing the 2 x 5 line leaves 40 - 10 = 30.
            Assert.Equal(30m, Scalar<decimal>("select wartosc from zamowienie where zam_id = :zam", new { zam }));
        }

        [Fact]
        public void UndeliveredRestGoesToACancellationOrder()
        {
            var sv = new SVZamowienie();
            int zam = NewOrder(sv, out var numer);
            sv.ZapiszPozycjeZamowienia(92001, 92, zam, 5m, 10m, 0, null, 1, "", -1);
            // Five confirmed as ordered, two delivered: three are left undelivered.
            Exec("update pozycja_zamowienia set ilosc_zamowiona = 5, ilosc_zrealizowana = 2 where zam_id = :zam", new { zam });
            sv.AktualizujStatusZamowienia(zam, 1, DateTime.Today);
            Assert.True(sv.UsunNiezrealizowanaCzescZamownienia(zam, false, 92, 1), Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            // The original keeps the 2 delivered; the 3 missing go to a cancelled order with the same number and a suffix.
            Assert.Equal(2m, Scalar<decimal>("select ilosc from pozycja_zamowienia where zam_id = :zam", new { zam }));
            // The only other order of branch 92 is the cancellation order. It keeps the original
            // number as its prefix, has realization status 'S' and order status 1.
            var canc = Scalar<string>("select numer || '|' || status_realizacji || '|' || status_zamowienia from zamowienie where filia_id = 92 and zam_id <> :zam", new { zam });
            Assert.StartsWith(numer, canc);
            Assert.EndsWith("|S|1", canc);
            Assert.Equal(3m, Scalar<decimal>("select ilosc from pozycja_zamowienia p join zamowienie z on z.zam_id = p.zam_id where z.filia_id = 92 and z.zam_id <> :zam", new { zam }));
        }
    
        [Fact]
        public void OrderFactoryKeepsTheSendDate()
        {
            var info = new Order.OrderInfo { Buyer = new Order.BuyerData { BranchId = 92 }, Supplier = new Order.SupplierData { SupplierId = 92001 }, RefNo = "ZAM/1", SendDate = DateTime.Today, OrderStatus = 1 };
            // Both the new order and the cancelled order carry the info's SendDate into SendData.
            Assert.Equal(DateTime.Today, OrderFactory.NewOrder(1, info, "ZAM/2").SendData);
            Assert.Equal(DateTime.Today, OrderFactory.CancelledOrder(1, info, "ZAM/1/A").SendData);
        }
    
        [Fact]
        public void ReorderProposalFromMinMaxStockAndPacks()
        {
            var sv = new SVZamowienie();
            int zam = NewOrder(sv, out _);
            sv.ZapiszPozycjeZamowienia(92001, 92, zam, 3m, 10m, 1, null, 1, "", -1);
            Exec(@"update pozycja_zamowienia set ilosc_zamowiona = 3 where zam_id = :zam;
                   update artykul set aktywny = 'T', id_zastepnika = null, ilosc_w_opakowaniu_a = 5, id_dostawcy_wiodacego = 92001 where art_id in (92001, 92002);
                   update magazyn set stan_minimalny = 10, stan_maksymalny = 20, stan_calkowity = 4, stan_wz = 0 where art_id = 92001 and nr_magazynu = 92;
                   update magazyn set stan_minimalny = 10, stan_maksymalny = 20, stan_calkowity = 11 where art_id = 92002 and nr_magazynu = 92", new { zam });
            // Up to the maximum: 20 - 3 on order - 4 in stock = 13, rounded up to packs of 5 = 15; the article above its minimum is not proposed.
            DataTable t = sv.ZwrocListeZamowieniaMinMax(92001, 92, "P92", true, true, true, false, false, DateTime.MinValue, DateTime.MinValue, 92, null);
            // A single row: article 92002 has stock 11, above its minimum, so only 92001 is
            // proposed.
            Assert.Equal(15m, Convert.ToDecimal(t.Rows.Cast<DataRow>().Single()["ILOSC"]));
            // Up to the minimum, no orders, no packs: 10 - 4 = 6.
            t = sv.ZwrocListeZamowieniaMinMax(0, 92, "P92", false, false, false, false, false, DateTime.MinValue, DateTime.MinValue, 92, null);
            Assert.Equal(6m, Convert.ToDecimal(t.Rows.Cast<DataRow>().Single()["ILOSC"]));
            // With a date range the WZ stock is what the period's issues took: 4 in stock, 3 issued, minimum 10 - (4 - 3) = 9.
            Exec(@"delete from pozycja where dokmag_id = 92190; delete from dokument_mag where dokmag_id = 92190;
                   insert into dokument_mag(dokmag_id, rodzaj, nr_magazynu, data_wystawienia) values (92190, 'W', 92, '2024-05-10');
                   insert into pozycja(dokmag_id, art_id, ilosc, status) values (92190, 92001, 3, 'O')");
            t = sv.ZwrocListeZamowieniaMinMax(0, 92, "P92", false, false, false, true, false, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), 92, null);
            Assert.Equal(9m, Convert.ToDecimal(t.Rows.Cast<DataRow>().Single()["ILOSC"]));
        }

        [Fact]
        public void OnlineSupplierSettingsAndAccountNumbers()
        {
            var sv = new SVZamowienie();
            int zam = NewOrder(sv, out _);
            // Clears earlier online supplier data of contractor 92001 and sets its flags so it
            // qualifies as an online MPF supplier.
            Exec("delete from dost_online_numery where dos_id in (select dos_id from dostawca_online where kontr_id = 92001); delete from dostawca_online where kontr_id = 92001; update kontrahent set mpf = 'T', gp = 'N', aktywny = 'T' where kontr_id = 92001");
            Assert.True(sv.ZapiszDostawceOnline(92001, "http://127.0.0.1/ws1", "", 'T', 'N', 92, "ref", "std", 'N', "f", "c", "p"));
            // Saving again for the same contractor updates the existing row: one row comes back,
            // with the ws2 address.
            Assert.True(sv.ZapiszDostawceOnline(92001, "http://127.0.0.1/ws2", "", 'T', 'T', 92, "ref", "std", 'N', "f", "c", "p"));
            DataRow d = sv.ZwrocDaneDostawcyOnline(92001, 92).Rows.Cast<DataRow>().Single();
            Assert.Equal("http://127.0.0.1/ws2", d["adres_ws1"]);
            int dos = Convert.ToInt32(d["dos_id"]);
            var dt = new DataTable();
            // The column names are the ones the save reads. Id 0 marks new number rows.
            foreach (var c in new[] { "dostnumery_id", "fiks", "cyvedor", "pin", "nazwa", "glowne" }) dt.Columns.Add(c);
            dt.Rows.Add(0, "F1", "C1", "P1", "one", "T");
            dt.Rows.Add(0, "F2", "C2", "P2", "two", "N");
            Assert.True(sv.ZapiszNumeryDostawcyOnLine(dos, dt));
            int two = Scalar<int>("select dostnumery_id from dost_online_numery where dos_id = :dos and nazwa = 'two'", new { dos });
            Assert.True(sv.UstawGlowneNumery(dos, two));
            // After 'two' is made main, the main numbers for branch 92 give fiks F2.
            Assert.Equal("F2", sv.ZwrocDostawceMPFGlowneNumery(92).Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["dos_id"]) == dos)["fiks"]);
            // Numbers used by an order block removing the supplier.
            sv.AktualizujDostNumery(zam, two);
            Assert.True(sv.SprawdzUzycieNumerowDostawcyOnLine(two));
            // Removal returns 0 while an order uses the numbers, and 1 once the link is cleared;
            // the supplier's number rows go with it.
            Assert.Equal(0, sv.UsunDostawceOnline(dos));
            Exec("update zamowienie set dostnumery_id = null where zam_id = :zam", new { zam });
            Assert.Equal(1, sv.UsunDostawceOnline(dos));
            Assert.Equal(0, Scalar<int>("select count(*) from dost_online_numery where dos_id = :dos", new { dos }));
        }

        [Fact]
        public void TheOnlineSupplierOfAnInterfaceIsItsContractor()
        {
            // Online supplier 92001 is registered for interface 92001 but belongs to contractor
            // 92002, which the lookup must return.
            Exec("delete from dostawca_online where interfejs_id = 92001 or dos_id = 92001; insert into dostawca_online(dos_id, kontr_id, filia_id, interfejs_id) values (92001, 92002, 92, 92001)");
            Assert.Equal(92002, new SVZamowienie().ZwrocKontrIdDlaInterfejsu(92001));
        }

        [Fact]
        public void OrderListPagesFromAStartValue()
        {
            var sv = new SVZamowienie();
            int zam = NewOrder(sv, out var numer);
            // A qualified sort column is compared by its projected name in the outer query.
            Assert.Single(sv.ZwrocListeZamowien('N', 92, true, numer, true, "zam.numer", 1, 10, 0));
            // Sorted by zam_id the start value sets no condition, the row window applies.
            Assert.Single(sv.ZwrocListeZamowien('N', 92, true, zam, true, "zam_id", 1, 10, 0));
        }

        [Fact]
        public void OrderListsLocksNotesAndSupplierAnswers()
        {
            var sv = new SVZamowienie();
            int zam = NewOrder(sv, out var numer);
            Exec("delete from uzytkownik where uzyt_id = 92400; insert into uzytkownik(uzyt_id, login, nazwisko_imie) values (92400, 'u92', 'Jan 92')");
            sv.ZapiszPozycjeZamowienia(92001, 92, zam, 3m, 10m, 0, null, 1, "", -1);
            // Counts the single order left by NewOrder.
            Assert.Equal(1, sv.ZwrocIloscZamowien('N', 92, true));
            Assert.Single(sv.ZwrocListeZamowien('N', 92, true, null, true, "zam_id", 1, 10, 0));
            // Looked up by number with id 0; index 1 of the result holds the order number.
            Assert.Equal(numer, sv.ZwrocZamowienie(0, numer)[1]);
            Assert.Single(sv.ZwrocHistorieZamownienArtykulu(92001).Rows);
            // The first user takes the lock; the next one is told who holds it.
            Assert.Equal("", sv.ZablokujZamowienieDoEdycji(zam, 92400));
            Assert.Equal("Jan 92", sv.ZablokujZamowienieDoEdycji(zam, 1));
            sv.OdblokujZamowienieDoEdycji(zam, 92400, false);
            Assert.Equal("", sv.ZablokujZamowienieDoEdycji(zam, 1));
            Assert.True(sv.ZapiszUwagiZamowienia(zam, "pilne"));
            int poz = Scalar<int>("select id from pozycja_zamowienia where zam_id = :zam", new { zam });
            // Two answers for the same line. The non-central source gives 7 and the central one
            // gives 40, and they come back as the line's local and central stock.
            Assert.True(sv.ZapiszSzczegolyOdpowiedziPozycji(new System.Collections.Generic.List<SelroTro.MotoDB.Dtos.ZamowienieSzczegolyOdpowiedziDto> {
                new SelroTro.MotoDB.Dtos.ZamowienieSzczegolyOdpowiedziDto { ZamId = zam, PozycjaId = poz, MagazynZrodlowyNazwa = "L", Centrala = false, CzyAktywny = true, CzyIstnieje = true, Ilosc = 7 },
                new SelroTro.MotoDB.Dtos.ZamowienieSzczegolyOdpowiedziDto { ZamId = zam, PozycjaId = poz, MagazynZrodlowyNazwa = "C", Centrala = true, CzyAktywny = true, CzyIstnieje = true, Ilosc = 40 } }));
            DataRow r = sv.ZwrocPozycjeZamowienia(zam).Rows.Cast<DataRow>().Single();
            Assert.Equal("7.000|40.000", r["stanlokalny"] + "|" + r["stancentralny"]);
        }
}
}
