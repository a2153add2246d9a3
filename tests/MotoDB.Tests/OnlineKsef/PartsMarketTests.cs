/*
 * Tests SVPartsMarket's web-shop order handling against the shared database, using ids in the
 * 972xx and 977xx ranges. Seed builds three issue orders of one article, with baskets and open
 * lines, and the scan tests spread scans over them. SeedShopOrder builds a fully scanned order for
 * one customer, with its VAT rate, currency and rate tables, and the invoicing tests bill it while
 * the shop object records the order status. Each seed deletes its own rows first, so the tests can
 * rerun on the same database.
 */
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    /// <summary>Web-shop ("MuPa") orders: scanning in the warehouse, customers and their addresses (ids 972xx).</summary>
    public class PartsMarketTests
    {
        /// <summary>
        /// Three orders of article 97201: 4 units for K97A, 2 for K97B, and a second K97A order of
        /// 1 unit dated years earlier.
        /// </summary>
        static void Seed()
        {
            Db.Exec(@"delete from mupa_skan where poz_id between 97200 and 97299; delete from pozycja where poz_id between 97200 and 97299;
                delete from dokument_mag where dokmag_id between 97200 and 97299; delete from dokument_mag_koszyk where guid like 'g972%';
                delete from artykul where art_id = 97201; delete from artykul_kodkreskowy where art_id = 97201;
                insert into artykul(art_id, prefiks, indeks, prefiks_indeks, nazwa, rodzaj) values (97201, 'MP', '97201', 'MP97201', 'Klocki', 'T');
                insert into artykul_kodkreskowy(art_id, kod_kreskowy) values (97201, '590097201');
                insert into dokument_mag(dokmag_id, kontr_id, kontr_skrot, numer, rodzaj, data_wystawienia) values
                    (97201, 97200, 'K97A', 'WZ/972/1', 'W', '2024-01-10'), (97202, 97201, 'K97B', 'WZ/972/2', 'W', '2024-01-11'),
                    (97203, 97200, 'K97A', 'WZ/972/3', 'W', '2014-01-11');
                insert into dokument_mag_koszyk(guid, dokmag_wz_id, kontr_id) values ('g97201', 97201, 97200), ('g97202', 97202, 97201), ('g97203', 97203, 97200);
                insert into pozycja(poz_id, dokmag_id, art_id, ilosc, status) values (97201, 97201, 97201, 4, 'O'), (97202, 97202, 97201, 2, 'O'), (97203, 97203, 97201, 1, 'O');");
        }

        /// <summary>
        /// Keeps only rows of this test's positions, since the tables are shared.
        /// </summary>
        static DataRow[] Rows(DataTable t) => t.Rows.Cast<DataRow>().Where(r => (int)r["poz_id"] >= 97200 && (int)r["poz_id"] < 97300).ToArray();

        [Fact]
        public void A_scan_is_spread_over_open_order_items_and_can_be_undone()
        {
            Seed();
            var sv = new SVPartsMarket();
            // Only the first two orders are offered for scanning; the older order is left out.
            Assert.Equal(new[] { 97201, 97202 }, Rows(sv.ZaladujPozycjeDoSkanowaniaMuPa()).Select(r => (int)r["poz_id"]).OrderBy(i => i));

            // Scanning 5 by barcode fills the 4 units of 97201 and puts 1 on 97202. The result is
            // the article id with 0 left unplaced, and kontr lists per-customer quantities summing
            // to 5.
            Assert.Equal("97201|0.0", sv.ZapiszArtykulSkanMuPa("590097201", 0, 5, 7, out var kontr));
            Assert.Equal(5m, kontr.Sum(k => decimal.Parse(k.Split('|')[1])));
            // The scans are stored under user 7.
            Assert.Equal(5m, Db.Scalar<decimal>("select sum(ilosc) from mupa_skan where poz_id between 97200 and 97299 and uzyt_id = 7"));
            // over-scanning: one unit still fits (item 97202), the second is handed back
            var r2 = sv.ZapiszArtykulSkanMuPa("", 97201, 2, 7, out kontr).Split('|');
            // Scanning 2 by article id: 97202 has room for 1 more, so 1 comes back as unplaced.
            Assert.Equal(("97201", 1m), (r2[0], decimal.Parse(r2[1], System.Globalization.CultureInfo.InvariantCulture)));
            // kontr reports only the customer who received the unit.
            Assert.Equal(new[] { "K97B|1" }, kontr.Select(k => k.Split('|')[0] + "|" + decimal.Parse(k.Split('|')[1]).ToString("0")));

            var left = Rows(sv.ZaladujPozycjeDoSkanowaniaMuPa());
            var scans = Rows(sv.ZaladujPozycjeZeskanowaneMuPa());
            // Every open line is now full, and 4 + 2 = 6 units are recorded as scanned.
            Assert.Empty(left);
            Assert.Equal(6m, scans.Sum(r => (decimal)r["ilosc"]));
            var klient = sv.ZaladujKlientowMuPa().Rows.Cast<DataRow>().Single(r => r["kontr_id"] is int k && k == 97200);
            // Customer K97A shows 4 ordered and 4 scanned; the older order's unit is not counted.
            Assert.Equal((4, 4), (System.Convert.ToInt32(klient["wszystkie"]), System.Convert.ToInt32(klient["zeskanowane"])));

            var scan = scans.First(r => (int)r["poz_id"] == 97202);
            // Removing the scan on 97202 puts that line back in the list to scan.
            Assert.True(sv.UsunSkanMuPa(System.Convert.ToInt32(scan["skan_id"])));
            Assert.Contains(97202, Rows(sv.ZaladujPozycjeDoSkanowaniaMuPa()).Select(r => (int)r["poz_id"]));

            // An unknown code returns "0" and leaves kontr null rather than empty.
            Assert.Equal("0", sv.ZapiszArtykulSkanMuPa("NOCODE97", 0, 1, 7, out kontr));
            Assert.Null(kontr);
        }
    
        [Fact]
        public void An_item_filled_by_several_partial_scans_takes_no_more_scans()
        {
            Seed();
            var sv = new SVPartsMarket();
            // Two scans of 3 fill 97201 (4 units) and 97202 (2 units), with the second scan split
            // over both lines.
            sv.ZapiszArtykulSkanMuPa("", 97201, 3, 7, out _);
            sv.ZapiszArtykulSkanMuPa("", 97201, 3, 7, out _);
            // A further unit has nowhere to go: it comes back whole, and kontr is empty.
            var r = sv.ZapiszArtykulSkanMuPa("", 97201, 1, 7, out var kontr).Split('|');
            Assert.Equal(("97201", 1m), (r[0], decimal.Parse(r[1], System.Globalization.CultureInfo.InvariantCulture)));
            Assert.Empty(kontr);
            // The unplaced unit leaves no zero or negative scan row behind.
            Assert.Equal(0, Db.Scalar<int>("select count(*) from mupa_skan where poz_id between 97200 and 97299 and ilosc <= 0"));
        }

        [Fact]
        public void A_shop_customer_is_registered_and_its_addresses_bound_to_the_basket()
        {
            // Removes customers left by earlier runs, found by short name or tax number, and the
            // test's baskets.
            Db.Exec("delete from kontrahent where skrot in ('SKLEP97', 'ANON97') or nip = '972-00-00'; delete from dokument_mag_koszyk where guid like 'g972%'");
            var sv = new SVPartsMarket();
            // Registers a company customer and returns its new id.
            int id = sv.ZalozKlientaMultiParts("127.0.0.1", "SKLEP97", "Sklep 97 Sp. z o.o.", "Opole", "45-001", "Ozimska 1", "", "", "Polska",
                "", "a@b.pl", "777", "972-00-00", "Jan", "Nowak", false);
            var k = Db.Scalar<string>("select skrot||'|'||nipx||'|'||rodzaj_blokady||'|'||rodzaj_odblokowania||'|'||f_ulica_nr from kontrahent where kontr_id=@id", new { id });
            // The tax number is stored in nipx without dashes, blockade kinds G and O are set, and
            // the street goes to f_ulica_nr.
            Assert.Equal("SKLEP97|9720000|G|O|Ozimska 1", k);
            // a short name already taken (and an anonymous customer) gets the new id as its short name
            int id2 = sv.ZalozKlientaMultiParts("127.0.0.1", "SKLEP97", "Inny", "Opole", "45-001", "Ozimska 2", "", "", "Polska", "", "", "", "", "", "", false);
            Assert.Equal(id2.ToString(), Db.Scalar<string>("select skrot from kontrahent where kontr_id=@id2", new { id2 }));

            Db.Exec("insert into dokument_mag_koszyk(guid, kontr_id) values ('g97299', @id)", new { id });
            // Registration created a default address, which the basket lookup must return.
            int domyslny = Db.Scalar<int>("select adres_id from adres where kontr_id=@id and domyslny='T'", new { id });
            Assert.Equal(domyslny, sv.ZwrocAdresIdDomyslnyKontrahenta(Db.OpenPg(), "g97299"));
            // With empty invoice fields and a filled delivery address, the basket gets the default
            // address for invoicing and a new non-default address for delivery.
            Assert.True(sv.ZalozAdresyKontrahentaMultiPartsIPowiazZZamwowieniem("g97299", "127.0.0.1", "", "", "", "", "", "", "", "",
                "Jan", "Nowak", "Dom", "Opole", "45-002", "Polna 3", "Polska", ""));
            int f = Db.Scalar<int>("select f_adres_id from dokument_mag_koszyk where guid='g97299'"), d = Db.Scalar<int>("select d_adres_id from dokument_mag_koszyk where guid='g97299'");
            Assert.Equal(domyslny, f);
            Assert.Equal("Polna 3", Db.Scalar<string>("select ulica_nr from adres where adres_id=@d and domyslny='N'", new { d }));
            // The two flags are stored as T and N, beside the discount 2.5 and the payment method
            // 3.
            sv.ZaktualizujZamowienie("g97299", true, false, 2.5m, 3);
            Assert.Equal("T|N|2.5|3", Db.Scalar<string>("select czy_fa_papierowa||'|'||osoba_prywatna||'|'||skonto||'|'||nr_sposobu_platnosci from dokument_mag_koszyk where guid='g97299'"));
        }
    
        static void SeedShopOrder()
        {
            // Seeds a VAT rate and a currency with a rate table at rate 1 for each of the last ten
            // days. It also seeds a customer, an open issue order of 2 units at price 10, and a
            // scan covering both units.
            Db.Exec(@"delete from mupa_skan where poz_id between 97700 and 97799; delete from pozycja where poz_id between 97700 and 97799 or doksp_id in (select doksp_id from dokument_sp where kontr_id = 97700);
                delete from dokument_sp where kontr_id = 97700; delete from dokument_mag where dokmag_id between 97700 and 97799;
                delete from dokument_mag_koszyk where guid like 'g977%'; delete from kontrahent where kontr_id = 97700; delete from artykul where art_id = 97701;
                delete from kurs where id_tabeli between 97700 and 97799; delete from tabela_kursow where id_tabeli between 97700 and 97799;
                delete from s_stawka_vat where nr_stawki_vat = 97; delete from s_waluta where nr_waluty = 97;
                insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (97, 23, '23%');
                insert into s_waluta(nr_waluty, symbol) values (97, 'P97');
                insert into tabela_kursow(id_tabeli, rodzaj, numer_tabeli, data_obowiazywania) select 97700 + n, 'K', 'T97/' || n, current_date - n from generate_series(1, 10) n;
                insert into kurs(id_tabeli, nr_waluty, kurs) select 97700 + n, 97, 1 from generate_series(1, 10) n;
                insert into kontrahent(kontr_id, skrot, nazwa, nr_waluty, skonto, nr_sposobu_platnosci, termin_platnosci, rodzaj_kraj, filia_id)
                    values (97700, 'MUPA97', 'Klient sklepu', 97, 0, 1, 14, 'K', 1);
                insert into artykul(art_id, prefiks, indeks, prefiks_indeks, nazwa, rodzaj, nr_stawki_vat) values (97701, 'MP', '97701', 'MP97701', 'Swieca', 'T', 97);
                insert into dokument_mag(dokmag_id, kontr_id, kontr_skrot, numer, rodzaj, status, data_wystawienia, filia_id) values (97701, 97700, 'MUPA97', 'WZ/977/1', 'W', 'Z', now(), 1);
                insert into dokument_mag_koszyk(guid, dokmag_wz_id, kontr_id) values ('g97701', 97701, 97700);
                insert into pozycja(poz_id, dokmag_id, art_id, ilosc, cena, rabat_procentowy, nr_stawki_vat, zmieniona_nazwa, docelowo, sztywna_cena, status)
                    values (97701, 97701, 97701, 2, 10, 0, 97, '', 'F', 'N', 'O');
                insert into mupa_skan(poz_id, ilosc, uzyt_id, data_skan) values (97701, 2, 7, now());");
        }

        [Fact]
        public void Scanned_shop_orders_are_invoiced_and_the_shop_is_told_they_are_prepared()
        {
            SeedShopOrder();
            // The shop object is opened at the configured server address with the credentials the
            // shop accepts.
            using (var shop = new Stubs.ShopApi.ShopApiStandIn(System.Configuration.ConfigurationManager.AppSettings["xpAdresSerwera"], "sklep97", "haslo97"))
            {
                shop.Orders["g97701"] = "Nowe";
                // another user has the customer open for editing; invoicing leaves that lock to them
                Db.Exec("delete from uzytkownik where uzyt_id = 97708; insert into uzytkownik(uzyt_id, nazwisko_imie) values (97708, 'Edytor 97'); update kontrahent set edycja_id = 97708 where kontr_id = 97700");
                // Invoices the scanned lines of customer 97700 and reports the order as prepared
                // to the shop.
                Assert.True(new SVPartsMarket().ZafakturujZeskanowaneMuPa(97700, 7, 1, 1));
                // The order status moves from Nowe to Przygotowane.
                Assert.Equal("Przygotowane", shop.Orders["g97701"]);
            }
            // The other user's edit lock on the customer is still in place after invoicing.
            Assert.Equal(97708, Db.Scalar<int?>("select edycja_id from kontrahent where kontr_id = 97700"));
            int doksp = Db.Scalar<int>("select doksp_id from pozycja where poz_id = 97701");
            // The scanned line now sits on a sales document of kind F for the customer.
            Assert.Equal("F|97700", Db.Scalar<string>("select rodzaj || '|' || kontr_id from dokument_sp where doksp_id = @doksp", new { doksp }));
        }

        [Fact]
        public void Invoicing_is_rolled_back_when_the_shop_refuses_the_status_change()
        {
            SeedShopOrder();
            // Different credentials make the shop refuse the status change.
            using (var shop = new Stubs.ShopApi.ShopApiStandIn(System.Configuration.ConfigurationManager.AppSettings["xpAdresSerwera"], "sklep97", "inne"))
            {
                shop.Orders["g97701"] = "Nowe";
                Assert.False(new SVPartsMarket().ZafakturujZeskanowaneMuPa(97700, 7, 1, 1));
                // The order's status in the shop is left unchanged.
                Assert.Equal("Nowe", shop.Orders["g97701"]);
            }
            // The rollback leaves the line without a sales document and the customer without an
            // edit lock.
            Assert.Null(Db.Scalar<int?>("select doksp_id from pozycja where poz_id = 97701"));
            Assert.Null(Db.Scalar<int?>("select edycja_id from kontrahent where kontr_id = 97700"));
        }
    }
}
