/*
 * Tests SVTrasyDostawy end to end in one ordered run: defining routes and delivery slots, linking
 * them to two contractors, and reading them back. It also covers the order of upcoming slots,
 * deletes that are refused while links exist, and a batch change of contractor route codes. The
 * slot days are computed from today, so the expected order holds on any date.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class DeliveryRoutesTests
    {
        const int K1 = 99901, K2 = 99902;

        [Fact]
        public void RoutesAndSlotsAreDefinedLinkedToContractorsAndScheduled()
        {
            // The contractors are recreated with route code "OLD", which the batch update at 394
            // expects as the old value.
            Db.Exec(@"delete from kontr_dostawy where kontr_id in (@k1,@k2); delete from s_trasa where symbol like 'CPM%'; delete from s_dostawa where symbol like 'CPM%';
                delete from kontrahent where kontr_id in (@k1,@k2); insert into kontrahent(kontr_id,skrot,trasa_kod) values (@k1,'KTR1','OLD'),(@k2,'KTR2','OLD');
                delete from h_zmiany where hist_id in (select hist_id from historia where klucz in (@k1,@k2));", new { k1 = K1, k2 = K2 });
            var sv = new SVTrasyDostawy();
            Assert.True(sv.ZapiszTrasa("CPM-R", "Trasa CPM", "opis", "2", "Kurier", "15.50"));
            int tr = sv.ZwrocTabeleTrasa().Rows.Cast<DataRow>().Where(r => r["symbol"].ToString() == "CPM-R").Select(r => (int)r["tr_id"]).Single();
            Assert.True(sv.EdytujTrasa(tr, "CPM-R", "Trasa CPM 2", "opis", "1", "Kurier", "16"));
            // A priority of "nie-liczba" is not a number, so the edit returns false.
            Assert.False(sv.EdytujTrasa(tr, "CPM-R", "x", "x", "nie-liczba", "x", "0"));

            // DayOfWeek gives 0 for Sunday, but the slots take 7 for Sunday. The same mapping is
            // repeated at 371 and 373.
            var day = (int)DateTime.Today.AddDays(2).DayOfWeek;
            Assert.Equal(1, sv.ZapiszDostawa("Rano", "08:00", day == 0 ? 7 : day, "", 'S', "CPM-D1"));
            // A second slot with symbol "CPM-D1" is refused with 0, even though its name differs.
            Assert.Equal(0, sv.ZapiszDostawa("Inna nazwa", "08:00", 1, "", 'S', "CPM-D1"));
            Assert.Equal(1, sv.ZapiszDostawa("Jutro", "09:30", (int)DateTime.Today.AddDays(1).DayOfWeek == 0 ? 7 : (int)DateTime.Today.AddDays(1).DayOfWeek, "", 'S', "CPM-D2"));
            var slots = sv.ZwrocTabelaDostawa().Rows.Cast<DataRow>().Where(r => r["symbol"].ToString().StartsWith("CPM")).ToDictionary(r => (string)r["symbol"], r => (int)r["dost_id"]);
            Assert.True(sv.EdytujDostawa(slots["CPM-D1"], "Rano", "07:45", day == 0 ? 7 : day, "zmiana", 'S', "CPM-D1"));

            Assert.True(sv.ZapiszDostaweKontrahenta(K1, tr, slots["CPM-D1"], "brama 2"));
            Assert.True(sv.ZapiszDostaweKontrahenta(K1, tr, slots["CPM-D2"], ""));
            Assert.True(sv.AktualizujDostaweKontrahenta(K1, tr, slots["CPM-D2"], "rampa"));
            // Each link shows the route's edited cost of 16 as 16.00.
            Assert.Equal("Rano|brama 2|16.00,Jutro|rampa|16.00", string.Join(",", sv.ZwrocDostawyKontrahenta(K1).Rows.Cast<DataRow>().Select(r => $"{r["nazwa"]}|{r["komentarz"]}|{r["koszt_transportu"]}")));
            // One name is returned per link, so KTR1 appears twice for its two slots on the route.
            Assert.Equal(new[] { "KTR1", "KTR1" }, sv.ZaladujKontrahentowDlaTrasy(tr));
            Assert.Equal(new[] { "KTR1" }, sv.ZaladujKontrahentowDlaDostawy(slots["CPM-D1"]));
            Assert.Equal(2, sv.ZwrocDostawyKontrahentowDlaTrasy(tr).Rows.Count);
            Assert.Contains(sv.ZwrocSlownikTras().Rows.Cast<DataRow>(), r => (int)r["tr_id"] == tr && r["priorytet"].ToString() == "1");
            Assert.Contains(sv.ZwrocSlownikDostaw().Rows.Cast<DataRow>(), r => (int)r["dost_id"] == slots["CPM-D1"] && r["godzina"].ToString() == "07:45");

            // The nearest slot comes first: tomorrow's before the one in two days.
            Assert.Equal(new[] { "Jutro", "Rano" }, sv.ZwrocTrasyKontrahenta(K1).Select(d => d.DeliveryName));

            // While a contractor link uses the slot or the route, deleting either returns 0.
            Assert.Equal(0, sv.UsunDostawe(slots["CPM-D1"]));
            Assert.Equal(0, sv.UsunTrase(tr));
            Assert.True(sv.UsunDostaweKontrahenta(K1, slots["CPM-D1"]));
            // Once the link to CPM-D1 is gone, the slot deletes with 1. The route stays linked
            // through CPM-D2.
            Assert.Equal(1, sv.UsunDostawe(slots["CPM-D1"]));

            // Route codes of a batch change together, or not at all.
            Assert.True(sv.AktualizujTrasaKodKontrahenci(new[] { $"{K1}|R1|OLD", $"{K2}|R2|OLD" }, 1));
            // Each entry has the form "id|new|old". The entry "zle" is malformed, so the call
            // returns false, and K1 stays R1 instead of becoming R9.
            Assert.False(sv.AktualizujTrasaKodKontrahenci(new[] { $"{K1}|R9|R1", "zle" }, 1));
            Assert.Equal("R1,R2", Db.Scalar<string>("select string_agg(trasa_kod, ',' order by kontr_id) from kontrahent where kontr_id in (@k1,@k2)", new { k1 = K1, k2 = K2 }));
        }
    }
}
