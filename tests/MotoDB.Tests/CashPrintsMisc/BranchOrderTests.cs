/*
 * Tests ordering by a branch that has a parent branch. Seed builds branch 99981 under parent 99982
 * with their main warehouses, two articles CPB1 and CPB2 with stock 5 and 4 at the branch and 10
 * of CPB1 at the parent, and customer 99981 known by the pair FXB9/CYB9. The repository and SVInne
 * tests read availability and hierarchy settings. The decorator tests pass a two-line order
 * through PurchaseProductOnlineDecorator.Handle, check how it is split between branch stock and
 * parent, and how replies merge back through CollectionModification.FixResultPosition. The logger
 * stub keeps every logged error as text so a test can assert none was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB.Cls;
using SelroTro.MotoDB.NadrzednoscFilii.Models;
using SelroTro.MotoDB.NadrzednoscFilii.Services;
using SelroTro.MotoDB.NadrzednoscFilii.Services.Source;
using SelroTro.MotoDB.NadrzednoscFilii.Utilities;
using SelroTro.MotoDB.Online;
using SelroTro.ProfiBiznesWS;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class BranchOrderTests
    {
        /// <summary>
        /// Every request and response logging method does nothing; only ZapiszWLoguBlad records,
        /// joining function, operation and exception text into Errors.
        /// </summary>
        sealed class Log : IWebServiceLogger
        {
            public readonly List<string> Errors = new List<string>();
            public void ZapiszPytanieWsLog(List<CLZamowienie> l, int k, string m, string n, string g, string z, string h) { }
            public void ZapiszPytanieWsLog(List<CLZamowienie> l, int k, string m, string n, string g, string z) { }
            public void ZapiszPytanieWsLog(string p, string o, int k, string m, string n, string g) { }
            public void ZapiszOdpowiedzWsLog(List<CLZamowienie> l) { }
            public void ZapiszPytOdpWsLog(List<string> p, List<string> o, int k, string m, string n, string g) { }
            public void ZapiszWLoguBlad(string f, string o, Exception ex) => Errors.Add(f + ": " + o + " " + ex);
        }

        /// <summary>
        /// Deletes then reinserts fixed rows so the tests can rerun; the settings row is added only
        /// when the table is empty. The branch's 12:00 hour is what GetSelectedDateTimes is
        /// expected to return, and the parent has no parent and no hour.
        /// </summary>
        static void Seed()
        {
            Db.Exec(@"delete from s_filia where filia_id in (99981,99982); insert into s_filia(filia_id,nazwa,num_id,filia_id_nadrzedna,zamowienie_stan_godzina) values (99981,'CPB',99981,99982,'12:00'),(99982,'CPB-N',99982,null,null);
                delete from s_magazyn where nr_magazynu in (99981,99982); insert into s_magazyn(nr_magazynu,nazwa,filia_id,glowny_dla_filii) values (99981,'MB',99981,'T'),(99982,'MN',99982,'T');
                delete from s_stawka_vat where nr_stawki_vat=99981; insert into s_stawka_vat values (99981,23,'23%');
                delete from s_waluta where nr_waluty=99981; insert into s_waluta(nr_waluty,symbol) values (99981,'PBX');
                delete from artykul where art_id in (99981,99982); insert into artykul(art_id,prefiks,indeks,prefiks_indeks,nazwa,nr_cyvedor,rodzaj,aktywny,podstawowa_cena_zbytu,nr_waluty_zbytu,nr_stawki_vat,ilosc_sprzedazna,nr_grupy_rabatowej,cena_bazowa)
                    values (99981,'CPB','1','CPB1','Tarcza','CPB1','T','T',50,99981,99981,1,0,40),(99982,'CPB','2','CPB2','Klocki','CPB2','T','T',20,99981,99981,1,0,15);
                delete from magazyn where art_id in (99981,99982); insert into magazyn(art_id,nr_magazynu,stan_calkowity) values (99981,99981,5),(99982,99981,4),(99981,99982,10);
                delete from kontrahent where kontr_id=99981; insert into kontrahent(kontr_id,skrot,nazwa,fiks,nr_cyvedor,aktywny,filia_id,nr_waluty,rodzaj_blokady,rodzaj_kraj,skonto_internet,wyliczanie_ujemnego_rabatu)
                    values (99981,'KCPB','Warsztat CPB','FXB9','CYB9','T',99981,99981,'Z','K',0,'N');
                insert into ustawienia(zaokr_detal) select '2' where not exists (select 1 from ustawienia);");
        }

        [Fact]
        public void OrderOfBranchWithParentIsSplitBetweenBranchStockAndParent()
        {
            Seed();
            var repo = new BranchRepository();
            // Branch is read from the branch's warehouse and MainBranch from the parent's; CPB2
            // has no magazyn row at the parent, so it reads 0.
            var avail = repo.GetArticleAvailabilities(new List<string> { "CPB1", "CPB2" }, 99981);
            Assert.Equal("CPB1:5:10,CPB2:4:0", string.Join(",", avail.OrderBy(a => a.PrefixIndex).Select(a => $"{a.PrefixIndex}:{a.ArtQuantity.Branch:0}:{a.ArtQuantity.MainBranch:0}")));
            Assert.Equal(99982, repo.GetMainBranchId(99981));
            Assert.Contains(repo.GetSelectedDateTimes(), t => t.BranchId == 99981 && t.DateTime.Value.TimeOfDay == new TimeSpan(12, 0, 0));

            // Lines are prefix_index|quantity|flag; CPB1 asks for 7 while the branch holds only 5.
            var lines = new List<string> { "CPB1|7|F", "CPB2|1|F" };
            // Each ReqOrder pairs a line with its position in the order.
            var ppo = new PurchaseProductOnlineCommandExtension("FXB9", "CYB9", lines, false, "test", "", false, "127.0.0.1",
                lines.Select((l, i) => new ReqOrder { Index = i, OrderLine = l }).ToList(), Guid.NewGuid().ToString());
            var log = new Log();
            var dec = new PurchaseProductOnlineDecorator(log, null, new IPv4Provider(), repo);
            var answer = dec.Handle(ppo, DateTime.Now);
            // The branch's stock covers 5 of CPB1 and all of CPB2; the other 2 of CPB1 go to the parent.
            // The blocked customer gets stock and prices of each part.
            Assert.Equal(new[] { "CPB1|5|F", "CPB2|1|F" }, dec.OnStock.Keys);
            Assert.Equal(new[] { "CPB1|2|F" }, dec.NoStock.Keys);
            // One reply line per part: the field after Z is the branch stock of the article (5 for
            // CPB1, 4 for CPB2), the prices 50 and 20 and the rate 23 match the seeded article and
            // VAT rows, and CPB1 appears twice because it is split.
            Assert.Equal(new[] { "Z|5.0000|0|50.00|50.00|23", "Z|4.0000|0|20.00|20.00|23", "Z|5.0000|0|50.00|50.00|23" }, answer);
            Assert.Empty(log.Errors);
        }
    
        [Fact]
        public void AnOrderSplitBetweenBranchAndParentMergesBackIntoTheOrdersLines()
        {
            Seed();
            // The customer's blocking kind becomes 'O' and earlier orders are cleared; technical
            // customer 99983 at the parent is linked to the branch through filia_kontrahent_tech,
            // document numbering formats are added for both branches' num_id, and a rate table
            // gives the seeded currency rate 1.
            Db.Exec(@"update kontrahent set rodzaj_blokady='O' where kontr_id=99981; delete from pozycja where art_id in (99981,99982);
                delete from dokument_mag where kontr_id=99981; delete from dokument_sp where kontr_id=99983; delete from kontrahent where kontr_id=99983;
                insert into kontrahent(kontr_id,skrot,nazwa,aktywny,filia_id,nr_waluty,rodzaj_kraj,skonto_internet,wyliczanie_ujemnego_rabatu) values (99983,'TCPB','CPB u nadrzednej','T',99982,99981,'K',0,'N');
                delete from filia_kontrahent_tech where filia_id=99981; insert into filia_kontrahent_tech(filia_id,filia_id_nadrzedna,kontr_id) values (99981,99982,99983);
                delete from dokumenty_numeracja where num_id in (99981,99982); insert into dokumenty_numeracja(rodzaj,format,zerowanie,numer,num_id)
                    select r, r || 'CPB {NR}', 'N', 0, 99981 from unnest(array['X','W','Z','O','E']) r union all select 'M', 'MCPB {NR}', 'N', 0, 99982;
                delete from kurs where id_tabeli=99981; delete from tabela_kursow where id_tabeli=99981;
                insert into tabela_kursow(id_tabeli,rodzaj,numer_tabeli,data_obowiazywania) values (99981,'B','BCPB',current_date); insert into kurs(id_tabeli,nr_waluty,kurs) values (99981,99981,1);");
            // The auto-order setting is read first and written back in finally, because ustawienia
            // is shared by all tests.
            string auto = Db.Scalar<string>("select online_suppliers_auto_order from ustawienia limit 1");
            Db.Exec("update ustawienia set online_suppliers_auto_order='T'");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // pl-PL uses a decimal comma, so the merged result below must not depend on the number
            // format; the original culture is restored in finally.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
            try
            {
                var lines = new List<string> { "CPB1|7|F", "CPB2|1|F" };
                // SetReqOrder builds the ReqOrder list straight from the lines.
                var ppo = new PurchaseProductOnlineCommandExtension("FXB9", "CYB9", lines, false, "test", "", false, "127.0.0.1", CollectionModification.SetReqOrder(lines), Guid.NewGuid().ToString());
                var log = new Log();
                var answer = new PurchaseProductOnlineDecorator(log, null, new IPv4Provider(), new BranchRepository()).Handle(ppo, DateTime.Now);
                // The assert message lists any logged errors.
                Assert.True(log.Errors.Count == 0, string.Join("\n", log.Errors));
                // 5 of CPB1 from the branch's stock and 2 from the parent come back as the one line of 7, under any culture
                Assert.Equal(new[] { "50|50|0|7|0|0|1", "20|20|0|1|0|0|1" }, CollectionModification.FixResultPosition(answer, 2));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; Db.Exec("update ustawienia set online_suppliers_auto_order=@auto; delete from filia_kontrahent_tech where filia_id=99981; delete from kurs where id_tabeli=99981; delete from tabela_kursow where id_tabeli=99981", new { auto }); }
        }

        [Fact]
        public void MergedReplyKeepsZdLinesApartFromTheOrdersLines()
        {
            // Lines start with the index of the order line they answer: 0 twice for CPB1's parts
            // of 5 and 2, 1 for CPB2, plus one Z line. With 2 order lines, FixResultPosition drops
            // the index, sums the quantity of lines sharing it (5 + 2 = 7), keeps order-line order
            // and puts the Z line after them.
            var reply = new List<string> { "0|50|50|0|5|0|0|1", "Z|5.0000|0|50.00|50.00|23", "0|50|50|0|2|0|0|1", "1|20|20|0|1|0|0|1" };
            Assert.Equal(new[] { "50|50|0|7|0|0|1", "20|20|0|1|0|0|1", "Z|5.0000|0|50.00|50.00|23" }, CollectionModification.FixResultPosition(reply, 2));
            // A reply made only of Z lines comes back unchanged.
            Assert.Equal(new[] { "Z|5", "Z|4", "Z|5" }, CollectionModification.FixResultPosition(new List<string> { "Z|5", "Z|4", "Z|5" }, 2));
        }

        [Fact]
        public void ParentBranchStockIsCountedPerArticle()
        {
            Seed();
            // The parent holds 10 of CPB1 and none of CPB2.
            var avail = new SelroTro.MotoDB.SVInne().GetArticleAvailabilities(new List<string> { "CPB1", "CPB2" }, 99981);
            Assert.Equal("CPB1:5:10,CPB2:4:0", string.Join(",", avail.OrderBy(a => a.PrefixIndex).Select(a => $"{a.PrefixIndex}:{a.ArtQuantity.Branch:0}:{a.ArtQuantity.MainBranch:0}")));
        }

        [Fact]
        public void QuantityOverBranchStockIsTakenFromWhatTheParentHas()
        {
            var art = new ArticleAvailability { ArtQuantity = new ArticleAvailability.Quantity { Branch = 5, MainBranch = 3 } };
            // Asking 6 of branch 5 and parent 3 uses the branch's 5 and 1 from the parent, leaving
            // 0 and 2; the call returns 0 here and -1 when refused.
            Assert.Equal(0, art.AdjustQuantity(6));
            Assert.Equal("0:2", $"{art.ArtQuantity.Branch:0}:{art.ArtQuantity.MainBranch:0}");
            // more than both still hold is refused
            Assert.Equal(-1, art.AdjustQuantity(3));
        }

        [Fact]
        public void ServiceSettingsOfBranchHierarchyOrderHoursAndWsLog()
        {
            Seed();
            // Gives the branch order hours 08:00 to 16:30 with hourly ordering on, and one ws_log
            // entry with one item line for the log read at the end.
            Db.Exec(@"update s_filia set zamowienie_od='08:00', zamowienie_do='16:30', obsluga_zamawiania_godzinowego='T' where filia_id=99981;
                delete from ws_log_pozycje where poz_id=99981; delete from ws_log where op_id=99981;
                insert into ws_log(op_id,ip,data,metoda,serwer,zrodlo) values (99981,'10.1.1.1','2026-01-02','ZamowTowary','srv','WS');
                insert into ws_log_pozycje(op_id,lp,pytanie,odpowiedz,poz_id) values (99981,1,'CPB1|2','OK',99981)");
            var sv = new SelroTro.MotoDB.SVInne();
            Assert.True(sv.CzyUzywanaNadrzednosc());
            Assert.True(sv.CzyFiliaJestNadrzedna(99982));
            Assert.False(sv.CzyFiliaJestNadrzedna(99981));
            // The customer found by the fiks and nr_cyvedor pair belongs to the branch.
            Assert.Equal(99981, sv.GetBranchByContractor("FXB9", "CYB9"));
            Assert.Equal(99982, sv.GetMainBranchId(99981));
            Assert.Equal("CPB1:5:10", string.Join(",", sv.GetArticleAvailabilities(new List<string> { "CPB1" }, 99981).Select(a => $"{a.PrefixIndex}:{a.ArtQuantity.Branch:0}:{a.ArtQuantity.MainBranch:0}")));
            // The order-from and order-to hours come first; the third entry, with nothing set for
            // it in the seed, comes back as TimeSpan.MinValue.
            var times = sv.GetSelectedTimes(99981);
            Assert.Equal(new[] { "08:00:00", "16:30:00" }, times.Take(2).Select(t => t.Time.ToString()));
            Assert.Equal(TimeSpan.MinValue, times[2].Time);
            Assert.True(sv.IsHourlyOrderingEnable(99981));
            var wms = sv.ZwrocUstawienieniaWMSDlaFilii().Single(w => w.FiliaId == 99981);
            // ObslugaMagazynu is 'N', order-to is the seeded 16:30, and the weekend start is
            // empty.
            Assert.Equal("N|16:30:00|", $"{wms.ObslugaMagazynu}|{wms.ZamowienieDo}|{wms.WeekendZamowienieOd}");
            // The parent was not given hourly ordering.
            Assert.False(sv.IsHourlyOrderingEnable(99982));
            // Element 1 is left out of the comparison; the rest are ip, method, server, source,
            // question and answer of the seeded log row.
            Assert.Equal(new[] { "10.1.1.1", "ZamowTowary", "srv", "WS", "CPB1|2", "OK" }, sv.ZwrocLogZamowieniaPozycji(99981).Where((x, i) => i != 1));
        }
    }
}
