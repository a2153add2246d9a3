/*
 * Covers the discount tables keyed by a serialized DiscoutGroupPosition. The position is stored as
 * jsonb in slowniki_grupy_rabatowe, rabat_ksztaltowanieceny, rabat_profil_ksztaltowanieceny and
 * the margin tables, and the test SQL matches it on DiscoutGroupId with ->>. The first test walks
 * one generated group g through article assignment, dictionary units, customer discount lookup,
 * the margin guard, the for-all-subgroups option, profile values and finally removal. The second
 * test prices order lines. Both switch ksztaltowanie_ceny_rabaty to 'T' and restore it in finally,
 * so a failed assertion does not leave the global flag changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Cls;
using SelroTro.MotoDB.GrupyRabatowe.Services;
using SelroTro.MotoDB.Slowniki.GrupyRabatowe;
using SelroTro.MotoDB.Sprzedaz.Contractor;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Slowniki.Models;
using Xunit;
using Pos = SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition;

namespace MotoDB.Tests.Articles
{
    public class ExtendedDiscountTests
    {
        [Fact]
        public void DictionaryProfileIndividualDiscountAndMarginGuardInPriceShapingMode()
        {
            var conn = new SimpleConnectionHandler();
            // Seeds profiles 96901 and 96902 and puts customer 96900 on 96901, after removing rows
            // from earlier runs.
            Db.Exec(@"delete from grupa_rabatowa where nazwa_grupy like 'T96X%'; delete from grupa_artykul where article_id = 96901;
                      delete from kontrahent where kontr_id = 96900; delete from rabat_ksztaltowanieceny where kontr_id = 96900; delete from bezpiecznik_brak_ksztaltowanieceny where kontr_id = 96900;
                      delete from s_profil_rabatowy where nr_profilu in (96901, 96902); insert into s_profil_rabatowy (nr_profilu, nazwa) values (96901, 'T96X P'), (96902, 'T96X P2');
                      insert into kontrahent (kontr_id, skrot, nr_profilu_rabat) values (96900, 'K96900', 96901)");
            // The default discount 30 is read back later as the unit's DefaultValue.
            int g = Db.Scalar<int>("insert into grupa_rabatowa (nazwa_grupy, domyslny_rabat) values ('T96X G', 30) returning gr_id");
            // Rows keyed by jsonb expose the group id as text, hence g.ToString().
            Db.Exec("delete from slowniki_grupy_rabatowe where slgr_id->>'DiscoutGroupId' = :g; delete from rabat_profil_ksztaltowanieceny where nr_profilu = 96901", new { g = g.ToString() });
            // Base price 50, sales price 100.
            Db.Article(96901, "T9M", "X1", 50m, 100m);
            // Only DiscoutGroupId is set, and this same value is serialized as the jsonb key
            // further down.
            var pos = new Pos { DiscoutGroupId = g };

            var articles = new ArticleGroupComboBoxServiceSource(conn);
            Assert.True(articles.ChangeArticleDiscoutGroup(g, 0, 0, 0, 96901));
            // Assigning the same group a second time still succeeds.
            Assert.True(articles.ChangeArticleDiscoutGroup(g, 0, 0, 0, 96901));
            Assert.Equal(g, articles.GetPositionForArticleById(96901).DiscoutGroupId);
            // Reads the article's group through a different handler and its own connection, not
            // the one that wrote it.
            using (var c = new SVDBManager().GetConnectionPostG())
                Assert.Equal(g, new DiscoutProfilesHandler(conn).GetDiscoutGroupId(96901, c));

            var dict = new DictionaryDiscoutGroupHandler(conn);
            var unit = new DiscoutGroupsUnit { Position = pos, MinMargin = 3m, PositionValues = new List<DiscoutGroupsUnit.DiscoutGroupValues> { new DiscoutGroupsUnit.DiscoutGroupValues { ProfileId = 96901, Value = 7 } } };
            // SaveNew followed by Edit on the same unit. The stored values 8 and 4 show that Edit
            // replaces both the profile value and the margin.
            dict.SaveNew(unit);
            unit.PositionValues[0].Value = 8; unit.MinMargin = 4m;
            dict.Edit(unit);
            var stored = dict.GetAll().Single(u => u.Position.DiscoutGroupId == g);
            Assert.Equal(8f, stored.PositionValues.Single().Value);
            Assert.Equal(4m, stored.MinMargin);
            // DefaultValue was never set on the unit, so 30 comes from the group's domyslny_rabat.
            Assert.Equal(30f, stored.DefaultValue);
            Assert.Equal(8m, dict.GetValuesFrom_slowniki_grupy_rabatowe(96901).Single(t => t.Item1.DiscoutGroupId == g).Item2.Value);
            // The out parameter returns the id of the profile found by name.
            Assert.Contains(dict.GetPositionByDiscoutName("T96X P", out int prof), u => u.Position.DiscoutGroupId == g);
            Assert.Equal(96901, prof);

            // The flag is global, so its old value is kept and put back in finally.
            string stary = Db.Scalar<string>("select ksztaltowanie_ceny_rabaty from ustawienia");
            Db.Exec("update ustawienia set ksztaltowanie_ceny_rabaty = 'T'");
            try
            {
                var art = new ArticleInformation(96901, 0, 50m, 0, 0, "T9M", 100m, 1);
                using (var c = new SVDBManager().GetConnectionPostG())
                {
                    // Without an individual row, the customer gets profile 96901's dictionary
                    // value 8.
                    Assert.Equal(8m, new SVCeny().ZwrocRabatKontrahenta(96900, art, out _, c));
                    // The jsonb key is the serialized pos, the same shape the dictionary uses.
                    Db.Exec("insert into rabat_ksztaltowanieceny (kontr_id, nr_grupy_rabatowej, rabat_procentowy) values (96900, :p::jsonb, 11)", new { p = Newtonsoft.Json.JsonConvert.SerializeObject(pos) });
                    // The individual 11 takes precedence over the profile's 8.
                    Assert.Equal(11m, new SVCeny().ZwrocRabatKontrahenta(96900, art, out _, c));
                }
            }
            finally { Db.Exec("update ustawienia set ksztaltowanie_ceny_rabaty = :stary", new { stary }); }

            var guard = new MinMarginControlHandler(new MinMarginControllHandlerSource(conn));
            Assert.True(guard.InsertUpdateDiscoutPosition(96900, pos));
            // A second insert of the same position still succeeds and leaves a single row, as
            // Single below shows.
            Assert.True(guard.InsertUpdateDiscoutPosition(96900, pos));
            Assert.Equal(g, guard.GetGroupsWithoutMinMarginControl(96900).Single().DiscoutGroupId);
            Assert.True(guard.RemovePosition(96900, pos));
            Assert.Empty(guard.GetGroupsWithoutMinMarginControl(96900));

            // "Value for all subgroups" option of the customer's profile entry.
            Db.Exec("delete from grupy_rabatowe_informacje where kontr_id = 96900");
            var extra = new DiscoutGroupExtraOptionService(conn);
            // Marks the profile entry for all subgroups, after which the contractor discount for
            // the article reports as overridden.
            Assert.True(extra.UpdateContractorForAllField(96900, pos, 96901, true));
            Assert.True(new DiscoutGroupContractorValue(conn).GetContractorDiscoutByArticleId(96900, 96901, pos).IsOverridedDiscout);
            // Moving the option to profile 96902 keeps it listed for the customer.
            extra.UpdateProfileNoForAllFields(96900, 96902);
            var opt = extra.GetAllPositionsWithMarkedForAllOption(96900).Single();
            Assert.True(opt.ForAllSubgroups);
            Assert.Equal(g, opt.Position.DiscoutGroupId);
            // Setting false under 96902 removes the option again.
            Assert.True(extra.UpdateContractorForAllField(96900, pos, 96902, false));
            Assert.Empty(extra.GetAllPositionsWithMarkedForAllOption(96900));

            var profiles = new DiscoutProfilesHandler(conn);
            // Seeds profile value 5 directly, and Edit then changes the default to 6.
            Db.Exec("insert into rabat_profil_ksztaltowanieceny (unit_position, nr_profilu, wartosc) values (:p::jsonb, 96901, 5)", new { p = Newtonsoft.Json.JsonConvert.SerializeObject(pos) });
            Assert.True(profiles.Edit(new DiscoutGroupsUnit { Position = pos, DefaultValue = 6 }, 96901));
            Assert.Equal(6f, profiles.GetAllContractorProfilesValues(96901).Single().DefaultValue);
            // The arguments are profile first, then customer, as the kontrahent check shows.
            profiles.EditContractorProfile(96902, 96900);
            Assert.Equal(96902, Db.Scalar<int>("select nr_profilu_rabat from kontrahent where kontr_id = 96900"));

            // Removing the group from the dictionary also leaves profile 96901 with no values.
            Assert.True(dict.RemoveDiscoutGroupFromDictionary(pos, DictionaryPositionType.Grupa));
            Assert.DoesNotContain(dict.GetAll(), u => u.Position.DiscoutGroupId == g);
            Assert.Empty(profiles.GetAllContractorProfilesValues(96901));
        }
        [Fact]
        public void OrderLinesArePricedFromTheTreeProfileAndTreeMarginInPriceShapingMode()
        {
            // The default currency becomes the articles' sales currency and the currency of the
            // exchange-rate row.
            int waluta = new SVKursyWalut().ZwrocWaluteDomyslna();
            var kontr = PricingTests.Customer(waluta);
            // Points customer 96500 at profile 96911 and removes its old jsonb-keyed margins.
            Db.Exec(@"delete from grupa_rabatowa where nazwa_grupy = 'T96Z G'; delete from grupa_artykul where article_id in (96911, 96912);
                      delete from kontr_min_marza_ksztaltowanieceny where kontr_id = 96500; update kontrahent set nr_profilu_rabat = 96911 where kontr_id = 96500");
            int g = Db.Scalar<int>("insert into grupa_rabatowa (nazwa_grupy, domyslny_rabat) values ('T96Z G', 0) returning gr_id");
            string pos = Newtonsoft.Json.JsonConvert.SerializeObject(new Pos { DiscoutGroupId = g });
            // Profile 96911 gets 15 on g in the dictionary, and the customer gets a 20% minimum
            // margin on g.
            Db.Exec(@"delete from slowniki_grupy_rabatowe where slgr_id->>'DiscoutGroupId' = :gs;
                      insert into slowniki_grupy_rabatowe (slgr_id, stored) values (:pos::jsonb, '[{""ProfileId"":96911,""Value"":15}]');
                      insert into kontr_min_marza_ksztaltowanieceny (kontr_id, nr_grupy_rabatowej, min_marza) values (96500, :pos::jsonb, 20)", new { gs = g.ToString(), pos });
            // Both articles get base price 10 and sales price 100.
            foreach (var a in new[] { 96911, 96912 }) Db.Article(a, "T9Z", "E" + a, 10m, 100m);
            // nr_cyvedor is set to prefix plus index so the order lines can name the articles.
            // FIFO purchase prices 10 and 80 are placed in warehouse 96590.
            Db.Exec(@"update artykul set nr_waluty_zbytu = :waluta, nr_cyvedor = prefiks_indeks where art_id in (96911, 96912);
                      insert into magazyn (art_id, nr_magazynu, cena_zakupu_fifo) values (96911, 96590, 10), (96912, 96590, 80)", new { waluta });
            var groups = new ArticleGroupComboBoxServiceSource(new SimpleConnectionHandler());
            groups.ChangeArticleDiscoutGroup(g, 0, 0, 0, 96911);
            groups.ChangeArticleDiscoutGroup(g, 0, 0, 0, 96912);
            // Adds a rate table for today with rate 1 for the sales currency.
            int tab = Db.Scalar<int>("insert into tabela_kursow (rodzaj, numer_tabeli, data_obowiazywania) values ('B', 'T96Z', current_date) returning id_tabeli");
            Db.Exec("insert into kurs (id_tabeli, nr_waluty, kurs) values (:tab, :waluta, 1)", new { tab, waluta });
            string stary = Db.Scalar<string>("select ksztaltowanie_ceny_rabaty from ustawienia");
            Db.Exec("update ustawienia set ksztaltowanie_ceny_rabaty = 'T'");
            try
            {
                // The lines name articles only by NrCyvedor, and ZwrocCenyVatNew fills
                // CenaKontrahent on these same objects.
                var lines = new List<CLZamowienie> { new CLZamowienie { NrCyvedor = "T9ZE96911" }, new CLZamowienie { NrCyvedor = "T9ZE96912" } };
                new SVCeny().ZwrocCenyVatNew(lines, kontr);
                // Profile 96911 gives 15% off 100; the tree margin of 20% raises the second to 80 / 0.8.
                Assert.Equal(85m, lines[0].CenaKontrahent);
                // The first line keeps 85 because (85 - 10) / 85 is about 88%, above 20%. For the
                // second line, (85 - 80) / 85 is about 5.9%, so the price is lifted to 80 / (1 -
                // 0.2) = 100.
                Assert.Equal(100m, lines[1].CenaKontrahent);
            }
            finally
            {
                // Restores the flag and removes the rate table, the extra warehouse and the
                // dictionary entry.
                Db.Exec(@"update ustawienia set ksztaltowanie_ceny_rabaty = :stary; delete from kurs where id_tabeli = :tab; delete from tabela_kursow where id_tabeli = :tab;
                          delete from s_magazyn where nr_magazynu = 96590; delete from slowniki_grupy_rabatowe where slgr_id->>'DiscoutGroupId' = :gs", new { stary, tab, gs = g.ToString() });
            }
        }
    }
}
