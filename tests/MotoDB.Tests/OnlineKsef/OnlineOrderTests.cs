using System;
using System.Collections.Generic;
using SelroTro.MotoDB.Cls;
using SelroTro.MotoDB.Online;
using SelroTro.ProfiBiznesWS;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    /// <summary>The customer web service's order (ZamowTowaryPH) as the service host calls it.</summary>
    public class OnlineOrderTests
    {
        /// <summary>The host's log, as the web service passes it in: here it keeps the answers and errors.</summary>
        sealed class HostLog : IWebServiceLogger
        {
            /// <summary>
            /// Each ZapiszWLoguBlad call adds one entry of the form "function: text exception", so
            /// tests can count errors and print them in a failure message.
            /// </summary>
            public readonly List<string> Errors = new List<string>();
            /// <summary>
            /// Stays null until the handler calls ZapiszOdpowiedzWsLog.
            /// </summary>
            public List<CLZamowienie> Answered;
            /// <summary>
            /// The request-logging overloads do nothing; only answers and errors are kept.
            /// </summary>
            public void ZapiszPytanieWsLog(List<CLZamowienie> l, int k, string m, string n, string g, string z, string h) { }
            public void ZapiszPytanieWsLog(List<CLZamowienie> l, int k, string m, string n, string g, string z) { }
            public void ZapiszPytanieWsLog(string p, string o, int k, string m, string n, string g) { }
            /// <summary>
            /// Keeps the handler's own list reference, so its Count is what the handler answered
            /// with.
            /// </summary>
            public void ZapiszOdpowiedzWsLog(List<CLZamowienie> l) => Answered = l;
            public void ZapiszPytOdpWsLog(List<string> p, List<string> o, int k, string m, string n, string g) { }
            /// <summary>
            /// The exception is appended through ToString, so its type, message and stack end up in
            /// the failure text.
            /// </summary>
            public void ZapiszWLoguBlad(string f, string o, Exception ex) => Errors.Add(f + ": " + o + " " + ex);
        }

        /// <summary>
        /// Deletes come before inserts so reruns do not collide on the fixed ids; the ustawienia
        /// row is inserted only when that table is empty.
        /// </summary>
        static void Seed()
        {
            // Numbering 97800 gets one row for each kind X, W, Z, O and E, formatted "<kind>97
            // {NR}" and starting at 0. The customer's fiks FX97 and number CY97 are what Order
            // sends.
            Db.Exec(@"delete from kontrahent where kontr_id = 97800; delete from s_filia where filia_id = 9781; delete from s_magazyn where nr_magazynu = 9781; delete from filia_kontrahent_tech where filia_id = 9781;
                delete from magazyn where art_id = 97801; delete from artykul where art_id = 97801;
                delete from s_stawka_vat where nr_stawki_vat = 97; delete from s_waluta where nr_waluty = 97;
                insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (97, 23, '23%');
                insert into s_waluta(nr_waluty, symbol) values (97, 'P97');
                insert into s_filia(filia_id, nazwa, num_id) values (9781, 'F9781', 97800);
                delete from dokumenty_numeracja where num_id = 97800;
                insert into dokumenty_numeracja(rodzaj, format, zerowanie, numer, num_id) select r, r || '97 {NR}', 'N', 0, 97800 from unnest(array['X','W','Z','O','E']) r;
                insert into s_magazyn(nr_magazynu, nazwa, filia_id, glowny_dla_filii) values (9781, 'M9781', 9781, 'T');
                insert into artykul(art_id, prefiks, indeks, prefiks_indeks, nazwa, nr_cyvedor, rodzaj, aktywny, podstawowa_cena_zbytu, nr_waluty_zbytu, nr_stawki_vat, ilosc_sprzedazna, nr_grupy_rabatowej, cena_bazowa)
                    values (97801, 'ON97', 'A', 'ON97A', 'Amortyzator', 'ON97A', 'T', 'T', 100, 97, 97, 1, 0, 80);
                insert into magazyn(art_id, nr_magazynu, stan_calkowity) values (97801, 9781, 3);
                insert into kontrahent(kontr_id, skrot, nazwa, fiks, nr_cyvedor, aktywny, filia_id, nr_waluty, rodzaj_blokady, rodzaj_kraj, skonto_internet, wyliczanie_ujemnego_rabatu)
                    values (97800, 'ONL97', 'Warsztat online', 'FX97', 'CY97', 'T', 9781, 97, 'Z', 'K', 0, 'N');
                insert into ustawienia(zaokr_detal) select '2' where not exists (select 1 from ustawienia);");
        }

        /// <summary>
        /// Three request lines: article ON97A with quantity 2 and flag F, the unknown symbol
        /// ON97NONE with quantity 1, and a "GUID|g97801|G" line.
        /// </summary>
        static PurchaseProductsOnlineCommand Order(string fiks) =>
            new PurchaseProductsOnlineCommand(fiks, "CY97", new List<string> { "ON97A|2|F", "ON97NONE|1", "GUID|g97801|G" }, false, "test", "", false, "127.0.0.1");

        [Fact]
        public void A_blocked_customer_is_answered_with_stock_and_prices_only()
        {
            Seed();
            var log = new HostLog();
            // The second constructor argument is passed as null in every test here.
            var answer = new PurchaseProductsOnlineCommandHandler(log, null, new IPv4Provider()).Handle(Order("FX97"));
            // The known article answers with stock 3, price 100.00 twice and VAT 23. The unknown
            // ON97NONE answers with -2 in every field.
            Assert.Equal(new[] { "Z|3.0000|0|100.00|100.00|23", "Z|-2|-2|-2|-2|-2" }, answer);
            // Only two answer entries are logged for three request lines, so the GUID line gives
            // no answer entry.
            Assert.Equal(2, log.Answered.Count);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public void An_unknown_customer_gets_one_authorisation_error_line()
        {
            Seed();
            var log = new HostLog();
            var answer = new PurchaseProductsOnlineCommandHandler(log, null, new IPv4Provider()).Handle(Order("NOFX97"));
            // The message repeats the fiks and customer number sent, and exactly one error is
            // logged.
            Assert.Equal("Błąd autoryzacji użytkownika. Fiks: NOFX97 Nr kontrahenta: CY97", Assert.Single(answer));
            Assert.Single(log.Errors);
        }

        [Fact]
        public void The_callers_ipv4_address_is_resolved()
        {
            // A literal address comes back unchanged.
            Assert.Equal("127.0.0.1", new IPv4Provider().GetAddress("127.0.0.1"));
            // A host name is resolved to a dotted four-number address.
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", new IPv4Provider().GetAddress("localhost"));
        }
    
        [Fact]
        public void An_order_is_reserved_from_stock_and_the_shortfall_bought_from_an_online_supplier()
        {
            Seed();
            // With 'O' the customer's order is booked rather than answered with stock and prices
            // only. Old supplier, order and document rows are removed, and rate table B97 for
            // today gives currency 97 the rate 1.
            Db.Exec(@"update kontrahent set rodzaj_blokady = 'O' where kontr_id = 97800;
                delete from dostawca_online where kontr_id = 97801; delete from kontrahent where kontr_id = 97801; delete from zamowienie where kontr_id = 97801;
                insert into kontrahent(kontr_id, skrot, nazwa, aktywny) values (97801, 'DOST97', 'Dostawca online 97', 'T');
                delete from pozycja where art_id = 97801; delete from dokument_mag where kontr_id = 97800;
                delete from kurs where id_tabeli = 97801; delete from tabela_kursow where id_tabeli = 97801;
                insert into tabela_kursow(id_tabeli, rodzaj, numer_tabeli, data_obowiazywania) values (97801, 'B', 'B97', current_date); insert into kurs(id_tabeli, nr_waluty, kurs) values (97801, 97, 1);");
            // The current setting is read first so finally can put it back.
            string auto = Db.Scalar<string>("select online_suppliers_auto_order from ustawienia limit 1");
            using (var ws = new Stubs.WSMotoKlient.WSMotoKlientStandIn())
            {
                // Supplier account with fiks SUPF97 and number SUPC97; the supplier row below
                // refers to it by these values.
                ws.AddClient("SUPF97", "SUPC97", "");
                // The supplier holds stock 10 of the same symbol ON97A; 5 ordered minus 3 local
                // stock leaves 2 to buy.
                var art = new Stubs.WSMotoKlient.WSMotoKlientStandIn.Article { Prefiks = "ON97", Indeks = "A", Symbol = "ON97A", CenaBrutto = 90, CenaNetto = 80, Stan = 10 };
                ws.AddArticle(art);
                Db.Exec(@"insert into dostawca_online(kontr_id, filia_id, interfejs_id, aktywny, skladaj_zamowienia_automatycznie, zamowienia_automatyczne_priorytet, dostawa_online_adresy)
                    values (97801, 9781, 1, 'T', 'T', 1, jsonb_build_object('WS1', @url::text, 'Fiks', 'SUPF97', 'Cyvedor', 'SUPC97', 'Pin', ''))", new { url = ws.Url });
                // The global switch must be on for the shortfall to be ordered from the supplier.
                Db.Exec("update ustawienia set online_suppliers_auto_order = 'T'");
                try
                {
                    var log = new HostLog();
                    var answer = new PurchaseProductsOnlineCommandHandler(log, null, new IPv4Provider()).Handle(
                        new PurchaseProductsOnlineCommand("FX97", "CY97", new List<string> { "ON97A|5|F", "GUID|g97802|G" }, false, "test", "", false, "127.0.0.1"));
                    // The failure message lists every logged error.
                    Assert.True(log.Errors.Count == 0, string.Join("\n", log.Errors));
                    // One order line gives one answer line.
                    var f = Assert.Single(answer).Split('|');
                    // 3 reserved from stock here (written like the order's own quantity), 2 bought from the supplier (its stock 10 -> 8), one purchase order to it
                    Assert.Equal("3|2", f[3] + "|" + f[4]);
                    // at the customer's price; the 2 bought wait on one waiting line, booked once
                    Assert.Equal("100", f[1]);
                    // Groups the customer's lines of article 97801 by document kind, with
                    // trim_scale stripping trailing zeros. X holds 3 at 100 and O holds 2 at 100,
                    // and 3 + 2 = 5 ordered.
                    Assert.Equal("O:2:100|X:3:100", Db.Scalar<string>(@"select string_agg(rodzaj || ':' || trim_scale(n) || ':' || c, '|' order by rodzaj) from (select d.rodzaj, sum(p.ilosc) n, string_agg(distinct trim_scale(p.cena)::text, ',') c
                        from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where p.art_id = 97801 and d.kontr_id = 97800 group by d.rodzaj) x"));
                    // One purchase order is written for the supplier 97801.
                    Assert.Equal(1, Db.Scalar<int>("select count(*) from zamowienie where kontr_id = 97801"));
                    Assert.Equal(8m, art.Stan);
                }
                finally { Db.Exec("update ustawienia set online_suppliers_auto_order = @auto; delete from kurs where id_tabeli = 97801; delete from tabela_kursow where id_tabeli = 97801", new { auto }); }
            }
        }

        [Fact]
        public void An_order_of_a_branch_with_a_parent_takes_the_rest_from_the_parents_stock_on_a_transfer()
        {
            Seed();
            // The branch has 2 in stock. Parent branch 9782 has main warehouse 9782 with stock 10,
            // numbering 97802 for kind 'M', and customer 97803 tied to branch 9781 through
            // filia_kontrahent_tech. No online supplier is left for this article.
            Db.Exec(@"update kontrahent set rodzaj_blokady = 'O' where kontr_id = 97800; update magazyn set stan_calkowity = 2 where art_id = 97801;
                delete from pozycja where art_id = 97801; delete from dokument_mag where kontr_id = 97800; delete from dokument_sp where kontr_id = 97803; delete from dostawca_online where kontr_id = 97801;
                delete from kurs where id_tabeli = 97801; delete from tabela_kursow where id_tabeli = 97801;
                insert into tabela_kursow(id_tabeli, rodzaj, numer_tabeli, data_obowiazywania) values (97801, 'B', 'B97', current_date); insert into kurs(id_tabeli, nr_waluty, kurs) values (97801, 97, 1);
                delete from kontrahent where kontr_id = 97803; delete from s_filia where filia_id = 9782; delete from s_magazyn where nr_magazynu = 9782;
                insert into s_filia(filia_id, nazwa, num_id) values (9782, 'F9782', 97802);
                delete from dokumenty_numeracja where num_id = 97802; insert into dokumenty_numeracja(rodzaj, format, zerowanie, numer, num_id) values ('M', 'M97 {NR}', 'N', 0, 97802);
                insert into s_magazyn(nr_magazynu, nazwa, filia_id, glowny_dla_filii) values (9782, 'M9782', 9782, 'T');
                insert into magazyn(art_id, nr_magazynu, stan_calkowity) values (97801, 9782, 10);
                insert into kontrahent(kontr_id, skrot, nazwa, aktywny, filia_id, nr_waluty, rodzaj_kraj, skonto_internet, wyliczanie_ujemnego_rabatu)
                    values (97803, 'TECH97', 'Filia 9781 u nadrzednej', 'T', 9782, 97, 'K', 0, 'N');
                insert into filia_kontrahent_tech(filia_id, filia_id_nadrzedna, kontr_id) values (9781, 9782, 97803);");
            string auto = Db.Scalar<string>("select online_suppliers_auto_order from ustawienia limit 1");
            // Auto ordering is on here too, yet the rest comes from the parent, since no online
            // supplier rows exist.
            Db.Exec("update ustawienia set online_suppliers_auto_order = 'T'");
            try
            {
                var log = new HostLog();
                var answer = new PurchaseProductsOnlineCommandHandler(log, null, new IPv4Provider()).Handle(
                    new PurchaseProductsOnlineCommand("FX97", "CY97", new List<string> { "ON97A|5|F", "GUID|g97803|G" }, false, "test", "", false, "127.0.0.1"));
                // The failure message lists every logged error.
                Assert.True(log.Errors.Count == 0, string.Join("\n", log.Errors));
                // 2 reserved at the branch, 3 on a transfer in preparation from the parent's main warehouse (reserved there),
                // the 3 waiting at the branch once, on one line that the transfer line points to
                var f = Assert.Single(answer).Split('|');
                // Fields are parsed invariantly so "5.0000" and "5" compare alike. All 5 count in
                // field 3 and none in field 4, unlike the supplier test's 3 and 2.
                Assert.Equal((5m, 0m), (decimal.Parse(f[3], System.Globalization.CultureInfo.InvariantCulture), decimal.Parse(f[4], System.Globalization.CultureInfo.InvariantCulture)));
                // Branch lines of kind X hold 2 and of kind O hold 3, 5 in all.
                Assert.Equal("O:3|X:2", Db.Scalar<string>(@"select string_agg(d.rodzaj || ':' || trim_scale(p.ilosc), '|' order by d.rodzaj)
                    from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where p.art_id = 97801 and d.kontr_id = 97800"));
                // The transfer is a kind 'M' sales document of customer 97803 with status 'Z'. Its
                // line takes 3 from warehouse 9782, and its poz_id_oczek equals the branch's O
                // line id.
                Assert.Equal("3:9782:Z:true", Db.Scalar<string>(@"select trim_scale(p.ilosc) || ':' || p.nr_magazynu_poz || ':' || d.status || ':' || (p.poz_id_oczek = o.poz_id)
                    from pozycja p join dokument_sp d on d.doksp_id = p.doksp_id and d.rodzaj = 'M' and d.kontr_id = 97803,
                    pozycja o join dokument_mag od on od.dokmag_id = o.dokmag_id and od.rodzaj = 'O' where p.art_id = 97801 and o.art_id = 97801"));
                // reserved: the branch 2 + 3 waiting, the parent 3 for the transfer
                Assert.Equal("9781:5|9782:3", Db.Scalar<string>("select string_agg(nr_magazynu || ':' || trim_scale(stan_rezerwacji), '|' order by nr_magazynu) from magazyn where art_id = 97801"));
            }
            finally { Db.Exec("update ustawienia set online_suppliers_auto_order = @auto; delete from filia_kontrahent_tech where filia_id = 9781; delete from kurs where id_tabeli = 97801; delete from tabela_kursow where id_tabeli = 97801", new { auto }); }
        }
    }
}
