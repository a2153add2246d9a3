using System;
using System.Globalization;
using System.Linq;
using SelroTro.MotoDB;
using Stubs.WSMotoKlient;
using Xunit;

namespace MotoDB.Tests.Inventory
{
    // Consignment stock with the supplier (SVKomis): consignment branch/warehouse 946, articles 94051-94052,
    // consignment receipt 94051 (delivery 94050), invoice 94052, consignment-flagged PZ 94053, user 94051.
    public class CommissionTests
    {
        static void Prepare()
        {
            // Deletes in dependency order: notifications that point at source rows, then the
            // archived and live source rows, then lines, and finally documents.
            Db.Exec("delete from komis_zgloszenia where pozzr_id in (select pozzr_id from pozycja_zrodlo where poz_id between 94050 and 94059 or pz_id between 94050 and 94059)");
            Db.Exec("delete from pozycja_zrodlo_komis_arch where poz_id between 94050 and 94059");
            Db.Exec("delete from pozycja_zrodlo where poz_id between 94050 and 94059 or pz_id between 94050 and 94059 or poz_id in (select poz_id from pozycja where art_id between 94051 and 94052)");
            Db.Exec("delete from pozycja where art_id between 94051 and 94052 or poz_id between 94050 and 94059");
            Db.Exec("delete from dokument_sp where filia_id = 946; delete from dokument_mag where filia_id = 946");
            Db.Branch(946, 946);
            Db.Exec("update s_filia set komis = 'T' where filia_id = 946");
            Db.User(94051, "Komis Filia");
            Db.Article(94051, 946, 3, 10m);
            Db.Article(94052, 946, 0, 1m);
            // The supplier code 'CYV' plus the article id is what the sold-goods report returns.
            Db.Exec("update artykul set nr_cyvedor = 'CYV' || art_id where art_id between 94051 and 94052");
            Db.Exec(@"insert into dokument_sp (doksp_id, numer, rodzaj, status, filia_id, uzyt_id, data_wystawienia, nr_fakt_dostawcy, znacznik) values
                        (94050, 'PZD/94050', 'D', 'W', 946, 94051, now() - interval '3 day', 'WZK/1', 0),
                        (94052, 'FV/94052', 'F', 'W', 946, 94051, now(), '', 0);
                      insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu, data_wystawienia, znacznik_mag) values
                        (94051, 'KOM/94051', '(', 'W', 946, 946, now() - interval '3 day', 0);
                      insert into pozycja (poz_id, dokmag_id, doksp_id, art_id, ilosc, ilosc_na_stanie, cena, status, nr_magazynu_poz) values
                        (94051, 94051, 94050, 94051, 5, 3, 10, 'O', 946),
                        (94052, null, 94052, 94051, 2, 0, 15, 'O', 946);
                      insert into pozycja_zrodlo (poz_id, pz_id, ilosc, data_pz) values (94052, 94051, 2, now() - interval '3 day')");
        }

        [Fact]
        public void SoldConsignmentGoods_AreReportedOnce()
        {
            Prepare();
            var k = new SVKomis();
            // Each returned line is "supplier code|quantity". The quantity is printed with three
            // decimals, so ".000" is stripped before comparing.
            var sold = k.PrzygotujSprzedane(946, 0, DateTime.MinValue);
            Assert.Equal("CYV94051|2", Assert.Single(sold).Replace(".000", ""));
            // Reporting adds a notification for the source row with status 'N'.
            Assert.Equal("N", Db.Scalar<string>("select status_obslugi from komis_zgloszenia where pozzr_id = (select pozzr_id from pozycja_zrodlo where poz_id = 94052)"));
            // A source that has already been reported is not returned again, whatever the start
            // date.
            Assert.Empty(k.PrzygotujSprzedane(946, 0, DateTime.MinValue));
            Assert.Empty(k.PrzygotujSprzedane(946, 0, DateTime.Today.AddDays(-1)));
        }

        [Fact]
        public void SoldSources_ArePointedAtTheConsignmentFlaggedPz()
        {
            Prepare();
            // znacznik_mag 4096 flags the PZ as consignment. Its issue date is a day in the past,
            // which OneSaleSource shows is needed.
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu, data_wystawienia, znacznik_mag) values (94053, 'PZ/94053', 'P', 'W', 946, 946, now() - interval '1 day', 4096);
                      insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, cena, status, nr_magazynu_poz) values (94053, 94053, 94051, 2, 2, 12, 'O', 946)");
            var k = new SVKomis();
            k.PrzygotujSprzedane(946, 0, DateTime.MinValue);
            // The whole 2-piece source is moved from receipt 94051 to PZ 94053, so the PZ goes
            // from 2 to 0 on stock. The old link is archived and its notification becomes 'W'. The
            // sale line takes the PZ price of 12 as its purchase price.
            Assert.True(k.PrzepiszZrodla(946));
            Assert.Equal("94053:2", Db.Scalar<string>("select string_agg(pz_id || ':' || round(ilosc), ',') from pozycja_zrodlo where poz_id = 94052"));
            Assert.Equal(0m, Db.Scalar<decimal>("select ilosc_na_stanie from pozycja where poz_id = 94053"));
            Assert.Equal("94051:2", Db.Scalar<string>("select pz_id || ':' || round(ilosc) from pozycja_zrodlo_komis_arch where poz_id = 94052"));
            Assert.Equal("W", Db.Scalar<string>("select status_obslugi from komis_zgloszenia kz join pozycja_zrodlo_komis_arch a on a.pozzr_id = kz.pozzr_id where a.poz_id = 94052"));
            Assert.Equal(12m, Db.Scalar<decimal>("select srednia_cena_zakupu from pozycja where poz_id = 94052"));
        }

        [Fact]
        public void SoldSources_TakeOnlyTheFreePartOfAPartlyBlockedPz()
        {
            Prepare();
            // The PZ has 2 on stock, but 1 of them is locked, so only 1 is free.
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu, data_wystawienia, znacznik_mag) values (94053, 'PZ/94053', 'P', 'W', 946, 946, now() - interval '1 day', 4096);
                      insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, cena, status, nr_magazynu_poz) values (94053, 94053, 94051, 2, 2, 1, 12, 'O', 946)");
            var k = new SVKomis();
            k.PrzygotujSprzedane(946, 0, DateTime.MinValue);
            Assert.True(k.PrzepiszZrodla(946));
            // The sale is split: 1 piece stays on receipt 94051 and 1 moves to PZ 94053.
            Assert.Equal("94051:1,94053:1", Db.Scalar<string>("select string_agg(pz_id || ':' || round(ilosc), ',' order by pz_id) from pozycja_zrodlo where poz_id = 94052"));
            Assert.Equal(1m, Db.Scalar<decimal>("select ilosc_na_stanie from pozycja where poz_id = 94053"));
        }

        [Fact]
        public void RemovingConsignment_LowersBranchStockToTheSupplierCount()
        {
            Prepare();
            var k = new SVKomis();
            // The code is "index|quantity", and the quantity is the supplier's count. Stock of 3
            // drops to 1 on both the receipt line and the warehouse.
            Assert.Empty(k.SkasujPozycjeZKomisu(946, new[] { "I4I94051|1" }, out var ok));
            Assert.True(ok);
            Assert.Equal("1:1", Db.Scalar<string>("select round(p.ilosc_na_stanie) || ':' || round(m.stan_calkowity) from pozycja p join magazyn m on m.art_id = p.art_id where p.poz_id = 94051"));
            // A count of 4 is above the 1 piece now on stock, so nothing is changed. ok is false
            // and one error message names the article.
            var bledy = k.SkasujPozycjeZKomisu(946, new[] { "I4I94051|4" }, out ok);
            Assert.False(ok);
            Assert.StartsWith("Artykuł I4I94051 nie został skasowany", Assert.Single(bledy));
        }

        [Fact]
        public void SupplierServer_GivesValueInvoicesAndRemovedItems()
        {
            Prepare();
            var k = new SVKomis();
            using (var ws = new WSMotoKlientStandIn())
            {
                var klient = ws.AddClient("F946", "CYV946", "pin946");
                ws.PutOnConsignment("F946", "CYV946", "I4I94051", 10, 10m);
                // 10 pieces at 10 each give a value of 100, returned as a string in the invariant
                // culture. A wrong PIN gives an empty string.
                Assert.Equal(100m, decimal.Parse(k.ZwrocWartoscKomisu("F946", "CYV946", "pin946", ws.BaseAddress), CultureInfo.InvariantCulture));
                Assert.Equal("", k.ZwrocWartoscKomisu("F946", "CYV946", "zly", ws.BaseAddress));

                Assert.Empty(k.PobierzNumeryFA("F946", "CYV946", "pin946", ws.BaseAddress));
                klient.Faktury.Add(("FK/94051", 94051, false));
                // Each invoice comes back as a row whose "NUMER" field holds its number.
                var fa = Assert.Single(k.PobierzNumeryFA("F946", "CYV946", "pin946", ws.BaseAddress));
                Assert.Equal("FK/94051", fa["NUMER"]);

                // 10 here; the centre removes 3 and still counts 7
                Db.Exec("update pozycja set ilosc_na_stanie = 10 where poz_id = 94051; update magazyn set stan_calkowity = 10 where art_id = 94051");
                ws.DeleteFromConsignment("F946", "CYV946", "I4I94051", 3);
                // The 3 removed at the supplier bring the local 10 down to 7 on both the line and
                // the warehouse, and no errors are returned.
                Assert.Empty(k.SprawdzSkasowanePozycje(ws.BaseAddress, 946, "F946", "CYV946", "pin946", out var ok));
                Assert.True(ok);
                Assert.Equal("7:7", Db.Scalar<string>("select round(p.ilosc_na_stanie) || ':' || round(m.stan_calkowity) from pozycja p join magazyn m on m.art_id = p.art_id where p.poz_id = 94051"));
                // A second check finds nothing new and returns null, still with ok true.
                Assert.Null(k.SprawdzSkasowanePozycje(ws.BaseAddress, 946, "F946", "CYV946", "pin946", out ok));
                Assert.True(ok);
                Assert.Null(k.PobierzNumeryFA("F946", "CYV946", "zly", ws.BaseAddress));
            }
            // Nothing listens on port 9 of the loopback address, so the call fails. It returns one
            // connection-error message and ok is false.
            Assert.StartsWith("Błąd połączenia z serwerem", Assert.Single(k.SprawdzSkasowanePozycje("http://127.0.0.1:9/", 946, "F946", "CYV946", "pin946", out var ok2)));
            Assert.False(ok2);
        }

        [Fact]
        public void Report_ListsConsignmentLinesAndResetZeroesThem()
        {
            Prepare();
            var k = new SVKomis();
            // Report type 0 lists the receipt line with its delivery's WZK/1 number and 3 on
            // stock; type 1 lists nothing for this data.
            var raport = k.ZaladujRaportKomisowy(0, 946);
            var row = Assert.Single(raport.Rows.Cast<System.Data.DataRow>());
            Assert.Equal("WZK/1", row["numer_wz"]);
            Assert.Equal(3m, Convert.ToDecimal(row["ilosc_na_stanie"]));
            Assert.Empty(k.ZaladujRaportKomisowy(1, 946).Rows.Cast<System.Data.DataRow>());

            // Preparing the consignment zeroes the stock of the receipt line and of the warehouse.
            Assert.True(k.PrzygotoawnieKomisu(946));
            Assert.Equal("0:0", Db.Scalar<string>("select round(p.ilosc_na_stanie) || ':' || round(m.stan_calkowity) from pozycja p join magazyn m on m.art_id = p.art_id where p.poz_id = 94051"));
        }

        [Fact]
        public void FinishingADelivery_MarksItCheckedAndDone()
        {
            Prepare();
            Db.Exec("update dokument_sp set status = 'P' where doksp_id = 94050");
            // The delivery is found by its number, and its status goes from 'P' to 'W'.
            new SVKomis().OznaczPzDKomisZakonczona("PZD/94050");
            Assert.Equal("W", Db.Scalar<string>("select status from dokument_sp where doksp_id = 94050"));
        }

        [Fact]
        public void ConsignmentPz_IsMadeFromASupplierDelivery()
        {
            Prepare();
            // Adds a transfer payment method and a pending delivery 94054 whose znacznik has 256
            // set. The delivery has one line of 4 pieces of article 94052 and supplier invoice
            // FK/94054.
            Db.Exec(@"delete from s_sposob_platnosci where nr_sposobu_platnosci = 946; insert into s_sposob_platnosci (nr_sposobu_platnosci, nazwa, rozliczenia, gotowka) values (946, 'przelew', 'T', 'N');
                      insert into dokument_sp (doksp_id, numer, rodzaj, status, filia_id, uzyt_id, data_wystawienia, nr_fakt_dostawcy, wartosc_faktury, kurs, nr_waluty, znacznik, nr_sposobu_platnosci, termin_platnosci, data_transakcji) values
                        (94054, 'PZD/94054', 'D', 'P', 946, 94051, now(), 'FK/94054', 12, 1, 1, 256, 946, now() + interval '14 day', now());
                      insert into pozycja (poz_id, doksp_id, art_id, ilosc, cena, status, nr_magazynu_poz) values (94054, 94054, 94052, 4, 3, 'O', 946)");
            // Creates a warehouse document flagged 4096, with the 4 pieces received and on stock.
            // It closes the delivery as 'W' and copies the supplier invoice number onto the new
            // document.
            Assert.True(new SVKomis().UtworzPZ("PZD/94054", out int dm));
            Assert.True(dm > 0);
            Assert.Equal(4096, Db.Scalar<int>("select znacznik_mag & 4096 from dokument_mag where dokmag_id = :dm", new { dm }));
            Assert.Equal("94052:4:4", Db.Scalar<string>("select art_id || ':' || round(ilosc) || ':' || round(ilosc_na_stanie) from pozycja where dokmag_id = :dm", new { dm }));
            Assert.Equal("W:FK/94054", Db.Scalar<string>("select status || ':' || nr_fakt_dostawcy from dokument_sp where doksp_id = 94054"));
            Assert.Equal("FK/94054", Db.Scalar<string>("select nr_fakt_dostawcy from dokument_mag where dokmag_id = :dm", new { dm }));
            // An unknown delivery number returns false.
            Assert.False(new SVKomis().UtworzPZ("PZD/NIEMA", out _));
        }

        [Fact]
        public void OneSaleSource_IsMovedToAnOlderConsignmentFlaggedPzOnly()
        {
            Prepare();
            Db.Exec(@"insert into dokument_mag (dokmag_id, numer, rodzaj, status, filia_id, nr_magazynu, data_wystawienia, znacznik_mag) values (94053, 'PZ/94053', 'P', 'W', 946, 946, now(), 4096);
                      insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, cena, status, nr_magazynu_poz) values (94053, 94053, 94051, 2, 2, 12, 'O', 946)");
            var k = new SVKomis();
            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                // a PZ issued today is not used yet
                k.PrzepnijKomisNaZielonePzJeżeliMozna(94052, conn);
                Assert.Equal(94051, Db.Scalar<int>("select pz_id from pozycja_zrodlo where poz_id = 94052"));
                Db.Exec("update dokument_mag set data_wystawienia = now() - interval '1 day' where dokmag_id = 94053");
                // With the PZ issued a day earlier, the source moves to PZ 94053 and the old
                // 2-piece link goes to the archive.
                k.PrzepnijKomisNaZielonePzJeżeliMozna(94052, conn);
            }
            Assert.Equal("94053:2", Db.Scalar<string>("select string_agg(pz_id || ':' || round(ilosc), ',') from pozycja_zrodlo where poz_id = 94052"));
            Assert.Equal(2m, Db.Scalar<decimal>("select ilosc from pozycja_zrodlo_komis_arch where poz_id = 94052"));
        }

        [Fact]
        public void AdminIntake_ReceivesTodaysConsignmentDeliveriesOntoConsignment()
        {
            Prepare();
            // Closes any other pending consignment deliveries from the last day, so the intake
            // below only receives 94055.
            Db.Exec("update dokument_sp set status = 'W' where rodzaj = 'D' and status = 'P' and (znacznik & 256) > 0 and data_wystawienia > current_date - 1");
            Db.Exec(@"insert into dokument_sp (doksp_id, numer, rodzaj, status, filia_id, uzyt_id, data_wystawienia, kurs, nr_waluty, znacznik) values
                        (94055, 'PZD/94055', 'D', 'P', 946, 94051, now(), 1, 1, 256);
                      insert into pozycja (poz_id, doksp_id, art_id, ilosc, cena, status, nr_magazynu_poz) values (94055, 94055, 94052, 3, 2, 'O', 946)");
            // consignment receipts are numbered by the numbering shared by all branches
            Db.Exec("insert into dokumenty_numeracja (rodzaj, format, zerowanie, numer, num_id) select '(', 'KOM/{NR}', 'N', 0, 0 where not exists (select 1 from dokumenty_numeracja where rodzaj = '(' and num_id = 0)");
            Assert.True(new SVKomis().PrzyjmijDostawyKomisoweAdmin());
            // All 3 pieces of article 94052 end up on stock, on '(' documents only.
            Assert.Equal("(:3", Db.Scalar<string>("select d.rodzaj || ':' || round(sum(p.ilosc_na_stanie)) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where p.art_id = 94052 group by d.rodzaj"));
        }

        [Fact]
        public void MotoFactoryDelivery_BecomesAReceiptWithItsPaymentDate()
        {
            Prepare();
            Db.Exec(@"delete from s_sposob_platnosci where nr_sposobu_platnosci = 946; insert into s_sposob_platnosci (nr_sposobu_platnosci, nazwa, rozliczenia, gotowka) values (946, 'przelew', 'T', 'N');
                      insert into dokument_sp (doksp_id, numer, rodzaj, status, filia_id, uzyt_id, data_wystawienia, nr_fakt_dostawcy, wartosc_faktury, kurs, nr_waluty, znacznik, nr_sposobu_platnosci, data_transakcji) values
                        (94056, 'PZD/94056', 'D', 'P', 946, 94051, now(), 'MF/94056', 6, 1, 1, 0, 946, now());
                      insert into pozycja (poz_id, doksp_id, art_id, ilosc, cena, status, nr_magazynu_poz) values (94056, 94056, 94052, 2, 3, 'O', 946)");
            var termin = DateTime.Today.AddDays(30);
            // Receives delivery 94056 by id and number, and moves its line onto the new warehouse
            // document.
            Assert.True(new SVKomis().UtworzPZMotoFactory(94056, "PZD/94056", termin, out int dm));
            Assert.Equal(dm, Db.Scalar<int>("select dokmag_id from pozycja where poz_id = 94056"));
            // The given date is written as the delivery's payment date.
            Assert.Equal(termin, Db.Scalar<DateTime>("select termin_platnosci from dokument_sp where doksp_id = 94056"));
            // A delivery id that does not exist returns false.
            Assert.False(new SVKomis().UtworzPZMotoFactory(94099, "PZD/94099", termin, out _));
        }
    }
}
