/*
 * Tests for SVArtykul, the service that writes articles, prefixes, rotation classes, extra
 * numbers, substitutes, supplier symbols and core-return articles. Field lists are passed as
 * "column|value|type" strings for inserts and "column=new|old" strings for updates. The services
 * answer with single-letter codes: 'o' done, 's' already exists, 'z' stale record, 'b' failure.
 * The tests clear their own T99/T9x prefixes and 962xx ids first, then check each write by reading
 * the tables back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class ArticleWriteTests
    {
        [Fact]
        public void ArticleIsCreatedEditedAndDeletedWithStockRowsSpecialPriceAndKit()
        {
            // Stock rows are deleted before the articles that own them, then every T99 article, so
            // the run starts without leftovers.
            Db.Exec("delete from magazyn where art_id in (select art_id from artykul where prefiks = 'T99'); delete from artykul where prefiks = 'T99'");
            Db.Exec("delete from cennik_kontrahenta where kontr_id = 96200; delete from kontrahent where kontr_id = 96200; insert into kontrahent (kontr_id, skrot) values (96200, 'K96200')");
            var sv = new SVArtykul();
            Db.Exec("delete from s_magazyn where nr_magazynu = 96291; insert into s_magazyn (nr_magazynu, nazwa) values (96291, 'T96 W')");
            int id = 0;
            // The type letters are s for text, f for a decimal written with a comma, and d for a
            // day-month-year date.
            var pola = new List<string> { "prefiks|T99|s", "indeks|NEW1|s", "prefiks_indeks|T99NEW1|s", "nazwa|Nowy|s", "podstawowa_cena_zbytu|12,5|f", "data_zalozenia|01-02-2026|d" };
            Assert.Equal('o', sv.ZapiszArtykul(pola, "T99NEW1", 9.5m, DateTime.Today, DateTime.MaxValue, 96200, 1, ref id));
            Assert.True(id > 0);
            // Saving the same prefix-index a second time returns 's' and inserts nothing.
            Assert.Equal('s', sv.ZapiszArtykul(pola, "T99NEW1", 0, DateTime.Today, DateTime.MaxValue, 0, 1, ref id));
            Assert.Equal(12.5m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = :id", new { id }));
            Assert.Equal(1, Db.Scalar<long>("select count(*) from magazyn where art_id = :id and nr_magazynu = 96291", new { id }));
            Assert.Equal(9.5m, Db.Scalar<decimal>("select cena from cennik_kontrahenta where kontr_id = 96200 and art_id = :id", new { id }));
            Db.Exec("delete from s_magazyn where nr_magazynu = 96291");

            // Optimistic lock: a stale record_update changes nothing.
            Assert.Equal('z', sv.AktualizujArtykul(new List<string> { "nazwa='Zmieniony'|Nowy" }, "T99NEW1", false, id, 0, DateTime.Today, DateTime.MaxValue, 0, 5, 1, 0));
            // Even with a contractor and a new price, a stale update leaves the special price at
            // 9.5.
            Assert.Equal('z', sv.AktualizujArtykul(new List<string> { "nazwa='Zmieniony'|Nowy" }, "T99NEW1", false, id, 7m, DateTime.Today, DateTime.MaxValue, 96200, 5, 1, 9.5m));
            Assert.Equal(9.5m, Db.Scalar<decimal>("select cena from cennik_kontrahenta where kontr_id = 96200 and art_id = :id", new { id }));
            // With the matching record_update of 0 the update succeeds, raises record_update to 1
            // and, with price 0, removes the contractor's special price.
            Assert.Equal('o', sv.AktualizujArtykul(new List<string> { "nazwa='Zmieniony'|Nowy" }, "T99NEW1", false, id, 0, DateTime.Today, DateTime.MaxValue, 96200, 0, 1, 9.5m));
            Assert.Equal("Zmieniony", Db.Scalar<string>("select nazwa from artykul where art_id = :id", new { id }));
            Assert.Equal(1, Db.Scalar<int>("select record_update from artykul where art_id = :id", new { id }));
            Assert.Equal(0, Db.Scalar<long>("select count(*) from cennik_kontrahenta where kontr_id = 96200 and art_id = :id", new { id }));
            // The update with an empty list and the flag set passes record_update 1, the value the
            // previous update left, and returns 's'.
            Assert.Equal('s', sv.AktualizujArtykul(new List<string>(), "T99NEW1", true, id, 0, DateTime.Today, DateTime.MaxValue, 0, 1, 1, 0));

            Db.Article(96201, "T99", "PART1");
            // Each kit entry is "component id|quantity": component 96201 is tied to the kit by
            // zestaw_id, and the kit row stores quantity 2.
            Assert.True(sv.ZapiszZestaw(id, 1, new[] { "96201|2" }));
            Assert.Equal(id, Db.Scalar<int>("select zestaw_id from artykul where art_id = 96201"));
            Assert.Equal(2m, Db.Scalar<decimal>("select ilosc from artykul_zestaw where zest_id = :id", new { id }));

            // Articles replaced by this one are pointed at its new substitute.
            Db.Article(96202, "T99", "OLD1"); Db.Article(96203, "T99", "SUB1");
            Db.Exec("update artykul set id_zastepnika = :id where art_id = 96202", new { id });
            // Changing this article's substitute to 96203 also moves 96202, which pointed at this
            // article, to 96203.
            Assert.Equal('o', sv.AktualizujArtykul(new List<string> { "id_zastepnika=96203|" }, "T99NEW1", false, id, 0, DateTime.Today, DateTime.MaxValue, 0, 1, 1, 0));
            Assert.Equal(96203, Db.Scalar<int>("select id_zastepnika from artykul where art_id = 96202"));

            // Deleting an article takes its core-return twin with it.
            Db.Article(96204, "T99", "NEW1_REG"); Db.Exec("update artykul set regeneracja_id = 96204 where art_id = :id", new { id });
            // Deleting the article also removes its core-return article 96204 and the stock rows
            // of both.
            Assert.True(sv.UsunArtykul(id));
            Assert.Equal(0, Db.Scalar<long>("select count(*) from magazyn where art_id in (:id, 96204)", new { id }));
            Assert.Equal(0, Db.Scalar<long>("select count(*) from artykul where art_id = 96204"));
            // Looking up the deleted prefix and index returns -1.
            Assert.Equal(-1, sv.ZwrocArtId("T99", "NEW1"));

            // A failing insert is rolled back: no article, no stock rows.
            int bad = 0;
            // The unknown column makes the insert fail with 'b', and no stock row is left for the
            // id the call reports.
            Assert.Equal('b', sv.ZapiszArtykul(new List<string> { "prefiks|T99|s", "prefiks_indeks|T99BAD|s", "nie_ma_kolumny|1|i" }, "T99BAD", 0, DateTime.Today, DateTime.MaxValue, 0, 1, ref bad));
            Assert.Equal(0, Db.Scalar<long>("select count(*) from magazyn where art_id = :bad", new { bad }));
        }

        [Fact]
        public void PrefixesAndRotationClassesAreMaintained()
        {
            Db.Exec("delete from s_prefiks where prefiks in ('T9A', 'T9B'); delete from rotacja where nazwa_rotacji = 'T96ROT'");
            var sv = new SVArtykul();
            Assert.Equal('o', sv.ZapiszPrefiks(new List<string> { "prefiks|T9A|s", "nazwa|Test|s", "przelicznik|1,5|f" }, "T9A", 1));
            Assert.Equal('s', sv.ZapiszPrefiks(new List<string> { "prefiks|T9A|s" }, "T9A", 1));
            Assert.Equal('o', sv.AktualizujPrefiks(new List<string> { "nazwa='Inna'|Test" }, "T9A", 1, 0));
            Assert.Equal("Inna", Db.Scalar<string>("select nazwa from s_prefiks where prefiks = 'T9A'"));
            Assert.Contains("T9A", sv.ZwrocPrefiksy(0));
            Assert.Contains(sv.ZwrocTabelePrefiks().Rows.Cast<System.Data.DataRow>(), r => r["prefiks"].ToString() == "T9A");
            Assert.Equal(1.5m, new SVCeny().ZwrocPrzelicznikiPrefiks()["T9A"]);
            Db.Article(96202, "T9B", "X");
            Db.Exec("insert into s_prefiks (prefiks) values ('T9B')");
            // T9B is still used by article 96202, so it cannot be deleted; T9A has no articles and
            // can.
            Assert.False(sv.UsunPrefiks("T9B"));
            Assert.True(sv.UsunPrefiks("T9A"));
            Assert.Equal(0, Db.Scalar<long>("select count(*) from s_prefiks where prefiks = 'T9A'"));

            Assert.Equal('o', sv.ZapiszRotacje(new List<string> { "nazwa_rotacji|T96ROT|s", "wartosc_domyslna|5|f" }, "T96ROT", 1));
            Assert.Equal('s', sv.ZapiszRotacje(new List<string> { "nazwa_rotacji|T96ROT|s" }, "T96ROT", 1));
            int rot = Db.Scalar<int>("select rot_id from rotacja where nazwa_rotacji = 'T96ROT'");
            // Each update entry is "column=new value|old value"; both columns are changed by one
            // call.
            Assert.Equal('o', sv.AktualizujRotacje(new List<string> { "wartosc_domyslna=7|5", "min_marza=3|0" }, "T96ROT", 1, rot));
            Assert.Equal(3m, Db.Scalar<decimal>("select min_marza from rotacja where rot_id = :rot", new { rot }));
            Assert.Equal(7m, Db.Scalar<decimal>("select wartosc_domyslna from rotacja where rot_id = :rot", new { rot }));
            Assert.True(sv.UsunRotacje(rot));
        }

        [Fact]
        public void LoadingThePrefixAndRotationTablesReleasesTheirConnections()
        {
            var sv = new SVArtykul();
            foreach (var q in new[] { "select * from s_prefiks order by prefiks", "select * from rotacja order by nazwa_rotacji" })
            {
                // The query counts other backends whose last statement is q, that is, connections
                // that ran the table load.
                const string open = "select count(*) from pg_stat_activity where datname = current_database() and pid <> pg_backend_pid() and query = :q";
                Npgsql.NpgsqlConnection.ClearAllPools(); // so that returned connections are reused, not rotated
                long before = Db.Scalar<long>(open, new { q });
                // Each table is loaded and disposed five times. Fewer than two extra backends
                // afterwards means the connections went back to the pool and were reused.
                for (int i = 0; i < 5; i++) (q.Contains("s_prefiks") ? sv.ZwrocTabelePrefiks() : sv.ZwrocTabeleRotacja()).Dispose();
                Assert.True(Db.Scalar<long>(open, new { q }) - before < 2, q);
            }
        }
        [Fact]
        public void ExtraNumbersSubstitutesAndSupplierSymbolsAreKept()
        {
            Db.Article(96211, "T9C", "S1");
            Db.Article(96212, "T9C", "S2");
            Db.Exec("update artykul set priorytet_sprzedazy = 'T' where art_id = 96212; delete from zamiennik where art_id in (96211, 96212)");
            Db.Exec("delete from df_artykul_mapowanie where art_id = 96211 or kontr_id = 96210; delete from kontrahent where kontr_id = 96210; insert into kontrahent (kontr_id, skrot) values (96210, 'D96210')");
            var sv = new SVArtykul();

            // Each extra number is "kind|number".
            Assert.True(sv.ZapiszDodatkoweNumeryArtykulu(96211, new[] { "0|OE-1", "2|CY-1" }));
            Assert.Equal(new[] { "0|OE-1", "2|CY-1" }, sv.WczytajNumeryArtykulu(96211));
            // A second save replaces the earlier numbers instead of adding to them.
            Assert.True(sv.ZapiszDodatkoweNumeryArtykulu(96211, new[] { "1|NST-1" }));
            Assert.Equal(new[] { "1|NST-1" }, sv.WczytajNumeryArtykulu(96211));

            // 96212 has sales priority set to 'T', so the check turns true only once it is linked
            // as a substitute.
            Assert.False(sv.CzyArtykulMaZamiennikiPriorytetowe(96211));
            Assert.True(sv.ZapiszZamiennik(96211, 96212, 1));
            Assert.True(sv.CzyArtykulMaZamiennikiPriorytetowe(96211));
            Assert.True(sv.EdytujZamiennik(96211, 96212, 2));
            Assert.Equal(2, Db.Scalar<int>("select typ from zamiennik where art_id = 96211 and zam_id = 96212"));
            Db.Exec("insert into zamiennik (art_id, zam_id, typ) values (96212, 96211, 2)");
            // Both directions of the pair are deleted, including the reverse row inserted just
            // above.
            Assert.True(sv.UsunZamiennik(96211, 96212, 2));
            Assert.Equal(0, Db.Scalar<long>("select count(*) from zamiennik where art_id in (96211, 96212)"));

            Assert.Equal(1, sv.ZapiszNumeryPowiazane(96211, new[] { new SelroTro.MotoDB.Dtos.ArtykulNumerDostawcyDto { KontrId = 96210, Numer = "SUP-1" } }));
            Assert.Equal("SUP-1", sv.ZwrocSymbol(96210, 96211));
            Assert.Equal("D96210", sv.ZwrocNumeryDostawcy(96211).Single().Skrot);
            Assert.Equal(1, sv.UsunNumeryPowiazaneDostawcy(96211, 96210));
            // When the supplier symbol has been removed, an empty string is returned, not null.
            Assert.Equal("", sv.ZwrocSymbol(96210, 96211));
        }
        [Fact]
        public void CoreReturnArticleIsCreatedEditedAndMapped()
        {
            Db.Exec("delete from magazyn where art_id in (select art_id from artykul where prefiks = 'T9D'); delete from artykul where prefiks = 'T9D'");
            Db.Article(96221, "T9D", "ALT1");
            Db.Article(96222, "T9D", "ALT2");
            var sv = new SVArtykul();

            // The core-return article is built from the parent: its prefix-index gets the suffix
            // _REG, its kind is 'K' and its base price is 120.
            Assert.True(sv.ZapiszArtykulRegeneracja(96221, 120m, 1, 1, 1, 1, 0, "wklad", "T"));
            int? reg = SVArtykul.ZwrocArtykulRegenerowanyId(96221);
            Assert.NotNull(reg);
            var row = sv.ZwrocArtykulId(reg.Value);
            Assert.Equal("T9DALT1_REG", row["prefiks_indeks"]);
            Assert.Equal("K", row["rodzaj"]);
            Assert.Equal(120m, Convert.ToDecimal(row["podstawowa_cena_zbytu"]));

            Assert.True(sv.EdytujArtykulRegeneracja(reg.Value, 150m, 1, 1, 1, 1, 0, "wklad 2", "T", "T"));
            Assert.Equal(150m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = :reg", new { reg }));
            Assert.Equal("T", Db.Scalar<string>("select tylko_faktura from artykul where art_id = :reg", new { reg }));
            using (var c = sv.GetConnectionPostG())
                Assert.True(sv.EdytujArtykulRegeneracjaAktywnosc(c, "T9D", "ALT1", 1, "N"));
            Assert.Equal("N", Db.Scalar<string>("select aktywny from artykul where art_id = :reg", new { reg }));
            // An article without a core-return article has nothing to change.
            using (var c = sv.GetConnectionPostG())
                Assert.True(sv.EdytujArtykulRegeneracjaAktywnosc(c, "T9D", "ALT2", 1, "N"));

            // The explicit pair is set, and an unmapped core-return article is tied to its parent by prefix-index.
            Db.Article(96223, "T9D", "ALT2_REG");
            Db.Exec("update artykul set rodzaj = 'K' where art_id = 96223");
            // The explicit pair "parent id|core-return id" is saved. The unmapped core-return
            // article ALT2_REG is also tied to 96222, whose prefix-index plus _REG matches it.
            Assert.True(sv.ZapiszMapowanieRegeneracji(new[] { "96221|" + reg }));
            Assert.Equal(96223, SVArtykul.ZwrocArtykulRegenerowanyId(96222));
        }
    }
}
