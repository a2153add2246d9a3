/*
 * Tests the SVArtykul read methods on articles created through the test Db helper with prefixes
 * T97, T98, T9P, T9S and T9I, so the filtered lists see only these rows. Most methods return
 * pipe-separated strings, and the assertions read fixed field positions from them: 0 id, 3
 * prefix+index, 14 price, 33 free stock, among others. The list tests call ZwrocArtykuly through a
 * lambda that fixes every argument except the keyset cursor, the direction and the search mode,
 * and pass it the rate tables read from SVCeny.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Abstractions.Articles;
using Xunit;

namespace MotoDB.Tests.Articles
{
    /// <summary>
    /// Each test creates its own articles by id and updates them in place, with no cleanup step.
    /// </summary>
    public class ArticleReadTests
    {
        [Fact]
        public void ArticleIsFoundByIdPrefixIndexBarcodeSymbolAndCoreReturn()
        {
            Db.Article(96101, "T97", "FIND1", 10m, 100m);
            Db.Article(96102, "T97", "FIND1_REG", 0m, 30m);
            // 96102 is set as the regenerated counterpart of 96101. With 5 in total, 1 on issue
            // documents and 1 reserved, free stock is 3, which field 33 shows below.
            Db.Exec("update artykul set regeneracja_id = 96102 where art_id = 96101; update magazyn set stan_calkowity = 5, stan_wz = 1, stan_rezerwacji = 1 where art_id = 96101");
            Db.Exec("delete from artykul_kodkreskowy where art_id = 96101; insert into artykul_kodkreskowy (art_id, kod_kreskowy) values (96101, '5900000096101')");
            Db.Exec("delete from df_artykul_mapowanie where art_id = 96101; insert into df_artykul_mapowanie (kontr_id, art_id, symbol) values (96100, 96101, 'SYM96101')");
            var sv = new SVArtykul();

            // Field 14 holds 100, the fifth argument given to Db.Article.
            string[] row = sv.ZwrocArtykul(96101, 0, 0, true, 1, false).Split('|');
            Assert.Equal("T97FIND1", row[3]);
            Assert.Equal(100m, decimal.Parse(row[14], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("3", row[33].Split('.')[0]);
            Assert.Equal("96101", sv.ZwrocArtykul("T97FIND1", 0, 0, false, 1, false).Split('|')[0]);
            // An unknown prefix+index returns an empty string, not null.
            Assert.Equal("", sv.ZwrocArtykul("T97NONE", 0, 0, false, 1, false));
            Assert.Equal(96101, sv.ZwrocArtykulKodKreskowy("5900000096101").Id);
            Assert.Equal(96101, sv.ZwrocArtykulNaPodstawieSymbolu("SYM96101", 96100).Id);
            // Symbol mappings are per contractor, so the same symbol under another contractor
            // finds nothing.
            Assert.Null(sv.ZwrocArtykulNaPodstawieSymbolu("SYM96101", 96199));
            // Lower-case prefix and index still find the article.
            Assert.Equal(96101, sv.ZwrocArtykulIdMBIZ("t97", "find1"));
            Assert.Equal("T97FIND1", sv.ZwrocArtykulId(96101)["prefiks_indeks"]);
            Assert.Equal(96102, SVArtykul.ZwrocArtykulRegenerowanyId(96101));
            // Given the regenerated article's id, this returns the article that points to it.
            Assert.Equal("96101", sv.ZwrocArtykulRegenerowany(96102, 0, 0, false, 1, false).Split('|')[0]);
            Assert.Equal(96101, sv.ZwrocArtId("5900000096101"));

            // On clearance (flag, dates around today, free stock) the customer price is the clearance price; field 68 keeps the regular one.
            Db.Exec("update artykul set wyprzedaz = 'T', wyp_cena = 80, wyp_data_od = current_date - 1, wyp_data_do = current_date + 1 where art_id = 96101");
            row = sv.ZwrocArtykul(96101, 0, 0, true, 1, false).Split('|');
            // Field 55 is the clearance flag, 39 the price charged, and 68 the regular price.
            Assert.Equal("T", row[55]);
            Assert.Equal(80m, decimal.Parse(row[39], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(100m, decimal.Parse(row[68], System.Globalization.CultureInfo.InvariantCulture));
            // With the end date set to yesterday the clearance no longer applies.
            Db.Exec("update artykul set wyp_data_do = current_date - 1 where art_id = 96101");
            Assert.Equal("N", sv.ZwrocArtykul(96101, 0, 0, true, 1, false).Split('|')[55]);
        }
        [Fact]
        public void ArticleListPagesByKeysetAndSearchesByTextNumberAndKit()
        {
            // Creates T98LIST0 to LIST2 as 96111 to 96113, with prices 50, 51 and 52.
            for (int i = 0; i < 3; i++) Db.Article(96111 + i, "T98", "LIST" + i, 10m, 50m + i);
            // Only 96113 gets stock, so the non-zero filter below returns it alone.
            Db.Exec("update artykul set nazwa = 'FILTR OLEJU T98' where art_id = 96112; update magazyn set stan_calkowity = 2 where art_id = 96113");
            Db.Exec("delete from artykul_numer where art_id = 96113; insert into artykul_numer (art_id, numer, rodzaj) values (96113, 'OEM96113', 2)");
            Db.Exec("delete from artykul_zestaw where zest_id = 96110; insert into artykul_zestaw (zest_id, art_id, ilosc) values (96110, 96111, 2), (96110, 96113, 1)");
            var sv = new SVArtykul();
            var ceny = new SVCeny();
            var prz = ceny.ZwrocPrzelicznikiPrefiks();
            var ke = ceny.ZwrocKursyExportoweDlaWalutySl();
            var kd = ceny.ZwrocKursyDetaliczneDlaWalutySl();
            // id and val are the keyset cursor: the last row's id and its value in the sort
            // column, prefiks_indeks. fwd chooses the direction, fts the search text, tryb the
            // search mode, and the last flag limits the list to non-zero stock. Pages hold two
            // rows.
            Func<int, string, bool, string, TrybFiltrowaniaDanych, bool, string[]> page = (id, val, fwd, fts, tryb, niezerowe) =>
                sv.ZwrocArtykuly(id, 0, 'B', "prefiks_indeks", val, true, 2, 1, 1, 1, true, prz, ke, kd, niezerowe, false, "T98", false, "", fwd, fts, tryb, null);

            var first = page(0, "", true, "", TrybFiltrowaniaDanych.Brak, false);
            Assert.Equal(new[] { "T98LIST0", "T98LIST1" }, first.Select(r => r.Split('|')[3]));
            // Going forward from LIST1 returns the remaining LIST2.
            Assert.Equal(new[] { "T98LIST2" }, page(96112, "T98LIST1", true, "", TrybFiltrowaniaDanych.Brak, false).Select(r => r.Split('|')[3]));
            // Going backward from LIST2 returns the two rows before it, still in ascending order.
            Assert.Equal(new[] { "T98LIST0", "T98LIST1" }, page(96113, "T98LIST2", false, "", TrybFiltrowaniaDanych.Brak, false).Select(r => r.Split('|')[3]));
            Assert.Equal("96112", page(0, "", true, "filtr oleju", TrybFiltrowaniaDanych.FTS, false).Single().Split('|')[0]);
            Assert.Equal("96113", page(0, "", true, "OEM96113", TrybFiltrowaniaDanych.OEM, false).Single().Split('|')[0]);
            Assert.Equal("96113", page(0, "", true, "", TrybFiltrowaniaDanych.Brak, true).Single().Split('|')[0]);
            Db.Exec("delete from artykul_kodkreskowy where art_id = 96111; insert into artykul_kodkreskowy (art_id, kod_kreskowy, typ) values (96111, '596111', 'EAN')");
            Assert.Equal("96111", page(0, "", true, "596111", TrybFiltrowaniaDanych.KodKreskowy, false).Single().Split('|')[0]);
            // The barcode is also found when the search text carries its type in front, as
            // "EAN596111".
            Assert.Equal("96111", page(0, "", true, "EAN596111", TrybFiltrowaniaDanych.KodKreskowy, false).Single().Split('|')[0]);
            // In Wszystkie mode a LIKE pattern matches the barcode, and an OEM number also
            // matches.
            Assert.Equal(new[] { "96111", "96113" }, page(0, "", true, "%6111%", TrybFiltrowaniaDanych.Wszystkie, false).Concat(page(0, "", true, "OEM96113", TrybFiltrowaniaDanych.Wszystkie, false)).Select(r => r.Split('|')[0]));

            var kit = sv.ZwrocListeSkladowychZestawu(96110, 1, 1, 1, prz, ke, kd, false);
            Assert.Equal(2, kit.Length);
            // Each kit row is the quantity, then '$', then the component's article row.
            Assert.Contains(kit, r => r.Split('$')[1].StartsWith("96111|") && decimal.Parse(r.Split('$')[0]) == 2m);
            // Text search (index, name, description) over four articles, two of them described with the searched word.
            Db.Article(96114, "T9S", "LIST3", 10m, 70m);
            // Of the four articles, 96112 and 96114 get the searched description. The pattern is
            // lower-case while the description is upper-case.
            Db.Exec("update artykul set opis = case when art_id in (96112, 96114) then 'T96 SZUKAJ' else 'T96 inny' end where art_id between 96111 and 96114");
            var found = sv.ZwrocArtykulySzukaj(0, "%t96 szukaj%", 'B', "prefiks_indeks", true, 1, 1, 1, true, 0, prz, ke, kd, false, false)
                .Select(r => r.Split('|')).OrderBy(r => r[0]).Select(r => string.Join("|", r[0], r[3], r[4], r[14], r[33])).ToArray();
            // The fields compared are id, prefix+index, name, price (51 and 70) and free stock,
            // which is zero for both.
            Assert.Equal(new[] { "96112|T98LIST1|FILTR OLEJU T98|51.00|0.0000", "96114|T9SLIST3|Art LIST3|70.00|0.0000" }, found);
        }
        [Fact]
        public void ArticleListSortedByLocationPagesOverArticlesWithoutLocation()
        {
            Db.Article(96131, "T9P", "LOC1", 10m, 50m);
            Db.Article(96132, "T9P", "LOC2", 10m, 50m);
            // 96132 has no location, so under location sorting it is compared as a single space.
            Db.Exec("update magazyn set lokalizacja = 'T96-A' where art_id = 96131; update magazyn set lokalizacja = null where art_id = 96132");
            var sv = new SVArtykul();
            var ceny = new SVCeny();
            var prz = ceny.ZwrocPrzelicznikiPrefiks();
            var ke = ceny.ZwrocKursyExportoweDlaWalutySl();
            var kd = ceny.ZwrocKursyDetaliczneDlaWalutySl();
            Func<int, string, string[]> page = (id, val) =>
                sv.ZwrocArtykuly(id, 0, 'B', "lokalizacja", val, true, 1, 1, 1, 1, true, prz, ke, kd, false, false, "T9P", false, "", true, "", TrybFiltrowaniaDanych.Brak, null);

            // No location is compared as a single space: that article comes first, and the next page goes on after it.
            Assert.Equal("96132", page(0, "").Single().Split('|')[0]);
            // The cursor (96132, " ") carries the position of the article without a location, so
            // the next page begins after it.
            Assert.Equal("96131", page(96132, " ").Single().Split('|')[0]);
        }
        [Fact]
        public void OtherReadsAndWritesListsLostSalesSalesPriceWithHistoryAndExport()
        {
            Db.Article(96121, "T9I", "O1", 10m, 20m);
            Db.Article(96122, "T9I", "O2", 10m, 30m);
            // The rows set here are: a currency rate of 2 for 96122's sale currency 961, a FIFO
            // purchase price of 7 for 96121, lost sales on 1 and 31 March and 1 April 2026, and a
            // history table entry for ARTYKUL if none exists.
            Db.Exec(@"update artykul set tecdoc_nr = 'TD1', dl_nr = 'DL1', nr_cyvedor = 'T9IO1', niezwracalny = 'T' where art_id = 96121;
                      update artykul set regeneracja_id = 96122 where art_id = 96121; update artykul set nr_waluty_zbytu = 961 where art_id = 96122;
                      delete from kurs where nr_waluty = 961; insert into kurs (id_tabeli, nr_waluty, kurs) values (96100, 961, 2);
                      delete from tabela_kursow where id_tabeli = 96100; insert into tabela_kursow (id_tabeli, rodzaj, numer_tabeli, data_obowiazywania) values (96100, 'P', 'T96/O', '2001-02-01');
                      update magazyn set cena_zakupu_fifo = 7 where art_id = 96121;
                      delete from sprzedaz_utracona where art_id = 96121;
                      insert into sprzedaz_utracona (art_id, ilosc, data_utraty) values (96121, 2, '2026-03-01 10:00'), (96121, 3, '2026-03-31 23:00'), (96121, 4, '2026-04-01');
                      insert into h_tabele (nr_tabeli, nazwa, h_nazwa) select 96100, 'ARTYKUL', 'h_zmiany' where not exists (select 1 from h_tabele where nazwa = 'ARTYKUL')");
            var sv = new SVArtykul();
            // 2 + 3 = 5: the 23:00 entry on 31 March counts, and the 1 April entry does not.
            Assert.Equal(5m, sv.UtraconaSprzedaz(96121, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31)));
            Assert.Equal(0m, sv.UtraconaSprzedaz(96121, new DateTime(2025, 1, 1), new DateTime(2025, 1, 2)));

            // Entries are "id|price", and 7 is the user id written to history.
            Assert.True(sv.ZapiszCeneZbytu(new[] { "96121|25.5", "96122|30" }, 7));
            Assert.Equal(25.5m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96121"));
            // History is written on its own thread.
            string hist = null;
            // Polls up to 50 times at 100 ms, about 5 seconds. The query builds "new|old" and
            // trims trailing zeros and the dot, so an old value of 20.0000 reads as "20".
            for (int i = 0; i < 50 && hist == null; i++, System.Threading.Thread.Sleep(100)) hist = Db.Scalar<string>(@"select z.nowa || '|' || trim(trailing '.' from trim(trailing '0' from z.stara)) from historia h join h_tabele t on t.nr_tabeli = h.nr_tabeli and t.nazwa = 'ARTYKUL'
                join h_zmiany z on z.hist_id = h.hist_id where h.klucz = 96121 and h.uzyt_id = 7 and h.czas_zmiany > now() - interval '1 minute' order by h.hist_id desc limit 1");
            // Commas are replaced in case the stored value uses a comma as decimal separator.
            Assert.Equal("25.5|20", hist.Replace(',', '.'));
            // An entry without a price makes the call return false.
            Assert.False(sv.ZapiszCeneZbytu(new[] { "96121" }, 7));

            var td = sv.GetTDShopsExportArticle().Single(a => a.NrCyvedor == "T9IO1");
            Assert.Equal("TD1", td.TecDocnr);
            // Return is false for this article even though its niezwracalny flag is 'T'.
            Assert.False(td.Return);

            string[] dane = sv.ZwrocDaneArtykulu(new[] { "T9IO2", "T9INONE" });
            // The price 60.00 is the sale price 30 times the rate 2 of currency 961.
            Assert.Equal("T9I|O2|Art O2|60.00", string.Join("|", dane[0].Split('|').Take(4)));
            // An unknown article gives "-2|-2" at its position in the result.
            Assert.Equal("-2|-2", dane[1]);
            // Returns the entries that were not found.
            Assert.Equal(new[] { "T9INONE" }, sv.WeryfikujListeArtykulow(new[] { "T9IO1", "T9INONE" }));
            Assert.Equal(96122, Convert.ToInt32(sv.ZwrocWierszArtykulu("T9I", "O2")["art_id"]));
            Assert.Equal("Art O1", sv.GetArticleName("T9I", "O1"));
            Assert.Equal(96121, sv.GetArticleId("T9I", "O1"));
            // An unknown article returns 0, not an exception.
            Assert.Equal(0, sv.GetArticleId("T9I", "NONE"));
            Assert.Equal(new[] { "T9I - O1 - Art O1" }, sv.GetArticlesShortInfo(new[] { 96121 }));
            Assert.Equal("O2", sv.ZwrocPrefiksIndeks(96122).Indeks);
            Assert.StartsWith("96121|", sv.DajArtykul(96121));
            var marza = sv.ZwrocArtykulDlaMarzy("T9IO1", 1);
            Assert.Equal(7m, marza.Cena_zakupu_fifo);
            // The control character becomes a space and the double quote becomes two single
            // quotes.
            Assert.Equal("a b''c", sv.WyczyscNiedozwoloneZnakiXml("a\u0001b\"c"));
        }
    }
}
