/*
 * Tests of SVKursyWalut covering currencies, rate tables and conversion out of a retired currency,
 * run against the shared database. The first test changes the global default currency flag, so it
 * notes the current default and restores it in finally. The other tests clear their own tables and
 * rates by number prefix or fixed ids before they start.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class CurrencyTests
    {
        [Fact]
        public void CurrencyIsAddedEditedMadeDefaultAndDeleted()
        {
            // The pattern 'Q%CP' matches both "QCP" and "QQCP", the symbols this test creates.
            Db.Exec("delete from kontrahent where kontr_id=99961; delete from s_waluta where symbol like 'Q%CP'");
            // The current default is remembered for the finally block, with 0 when no currency is
            // flagged.
            int dom = Db.Scalar<int?>("select nr_waluty from s_waluta where domyslna='T' limit 1") ?? 0;
            var sv = new SVKursyWalut();
            try
            {
                Assert.True(sv.ZapiszWalute("QCP", "Kraj", 'T'));
                int nr = Db.Scalar<int>("select nr_waluty from s_waluta where symbol='QCP'");
                // A newly saved currency gets the highest number in the table.
                Assert.Equal(nr, Db.Scalar<int>("select max(nr_waluty) from s_waluta"));
                Assert.True(sv.EdytujWalute(nr, "QQCP", "Inny kraj", 'N'));
                Assert.Equal("QQCP", sv.ZwrocNazweWaluty(nr));
                // This reads the mozliwoscdeaktyacji column for the test currency. It is false
                // until a contractor references the currency and true after.
                Func<bool> zajeta = () => (bool)sv.ZwrocTabeleWalut().Rows.Cast<DataRow>().Single(r => (int)r["nr_waluty"] == nr)["mozliwoscdeaktyacji"];
                Assert.False(zajeta());
                Db.Exec("insert into kontrahent(kontr_id,skrot,nr_waluty) values (99961,'KWAL',@nr)", new { nr });
                Assert.True(zajeta());

                Assert.True(sv.UstawDomyslnaWalute(nr));
                Assert.Equal(nr, sv.ZwrocWaluteDomyslna());
                // Making one currency the default leaves exactly one row flagged 'T'.
                Assert.Equal(1, Db.Scalar<int>("select count(*) from s_waluta where domyslna='T'"));
                Assert.True(sv.UsunWalute(nr));
                Assert.Null(sv.ZwrocNazweWaluty(nr));
                Assert.Equal(1, sv.ZwrocWaluteDomyslna());   // none flagged: currency 1
            }
            finally { Db.Exec("update s_waluta set domyslna = case when nr_waluty=@dom then 'T' else 'N' end", new { dom }); }
        }

        [Fact]
        public void RateTableIsKeyedByNumberAndRatesAreUpsertedAndDeletedWithIt()
        {
            Db.Exec("delete from kurs where id_tabeli in (select id_tabeli from tabela_kursow where numer_tabeli like 'CPM/%'); delete from tabela_kursow where numer_tabeli like 'CPM/%'");
            var sv = new SVKursyWalut();
            int id = sv.ZapiszEdytujTabeleKursow('A', "CPM/1", new DateTime(2026, 3, 2), new DateTime(2026, 3, 1));
            // Saving under the same table number "CPM/1" returns the same id. The kind stays 'A',
            // but both dates take the second call's values.
            Assert.Equal(id, sv.ZapiszEdytujTabeleKursow('B', "CPM/1", new DateTime(2026, 3, 3), new DateTime(2026, 3, 2)));
            Assert.Equal("A|2026-03-03", Db.Scalar<string>("select rodzaj||'|'||to_char(data_obowiazywania,'YYYY-MM-DD') from tabela_kursow where id_tabeli=@id", new { id }));
            // Each table is listed as "id|number|ticks|ticks", with the dates written as DateTime
            // ticks.
            Assert.Contains($"{id}|CPM/1|{new DateTime(2026, 3, 3).Ticks}|{new DateTime(2026, 3, 2).Ticks}", sv.ZwrocTabeleKursow('A'));

            Assert.True(sv.EdytujKurs(id, 99962, 4.5m));
            Assert.True(sv.EdytujKurs(id, 99962, 4.25m));
            // The second EdytujKurs replaced 4.5 rather than adding a row, so one rate is left,
            // shown with six decimals.
            Assert.Equal(new[] { "99962|4.250000" }, sv.ZwrocKursyWalut(id));
            Assert.Contains($"{id}|4.250000", sv.ZwrocKursyWalut(99962, 'A'));
            Assert.True(sv.EdytujTabeleKursow(id, "CPM/2", new DateTime(2026, 3, 4)));
            Assert.Equal("CPM/2", sv.ZwrocNaglowekTabeliKursu(id).Rows[0]["numer_tabeli"]);
            Assert.True(sv.UsunTabeleKursow(id));
            // Deleting the table removes its rates as well as its header.
            Assert.Empty(sv.ZwrocKursyWalut(id));
            Assert.Equal(0, sv.ZwrocNaglowekTabeliKursu(id).Rows.Count);
        }

        [Fact]
        public void RatesOfCurrencyAreListedForTheRequestedTableKindOnly()
        {
            Db.Exec(@"delete from kurs where id_tabeli in (99965,99966); delete from tabela_kursow where id_tabeli in (99965,99966);
                insert into tabela_kursow(id_tabeli,rodzaj,numer_tabeli,data_obowiazywania) values (99965,'A','CPK/A','2001-01-02'),(99966,'B','CPK/B','2001-01-02');
                insert into kurs(id_tabeli,nr_waluty,kurs) values (99965,99965,4.1),(99966,99965,4.3)");
            // The currency has rates in an 'A' table and a 'B' table. Asking for 'B' returns only
            // the 4.3 rate from table 99966.
            try { Assert.Equal(new[] { "99966|4.300000" }, new SVKursyWalut().ZwrocKursyWalut(99965, 'B')); }
            finally { Db.Exec("delete from kurs where id_tabeli in (99965,99966); delete from tabela_kursow where id_tabeli in (99965,99966)"); }
        }

        [Fact]
        public void ValueOfDocumentInRetiredCurrencyIsConvertedByTransitionRate()
        {
            // QOLD names QNEW as its successor, with transition rate 4. QNEW has no successor.
            Db.Exec(@"delete from s_waluta where nr_waluty in (99963,99964); insert into s_waluta(nr_waluty,symbol,nr_waluty_akt,kurs_przejscia) values (99963,'QOLD',99964,4),(99964,'QNEW',null,null);
                delete from dokument_sp where doksp_id in (99963,99964); insert into dokument_sp(doksp_id,nr_waluty,data_wystawienia) values (99963,99963,now()),(99964,99964,now())");
            var sv = new SVKursyWalut();
            // 1000.5 / 4 = 250.125, which comes back as 250.13.
            Assert.Equal(250.13m, sv.PrzeliczWartoscDlaNieaktywnejWaluty(1000.5m, 99963));
            // A currency with no successor leaves the value unchanged.
            Assert.Equal(1000.5m, sv.PrzeliczWartoscDlaNieaktywnejWaluty(1000.5m, 99964));
        }
    }
}
