using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Abstractions.Articles;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class ArticleReadTests
    {
        [Fact]
        public void ArticleIsFoundByIdPrefixIndexBarcodeSymbolAndCoreReturn()
        {
            Db.Article(96101, "T97", "FIND1", 10m, 100m);
            Db.Article(96102, "T97", "FIND1_REG", 0m, 30m);
            Db.Exec("update artykul set regeneracja_id = 96102 where art_id = 96101; update magazyn set stan_calkowity = 5, stan_wz = 1, stan_rezerwacji = 1 where art_id = 96101");
            Db.Exec("delete from artykul_kodkreskowy where art_id = 96101; insert into artykul_kodkreskowy (art_id, kod_kreskowy) values (96101, '5900000096101')");
            Db.Exec("delete from df_artykul_mapowanie where art_id = 96101; insert into df_artykul_mapowanie (kontr_id, art_id, symbol) values (96100, 96101, 'SYM96101')");
            var sv = new SVArtykul();

            string[] row = sv.ZwrocArtykul(96101, 0, 0, true, 1, false).Split('|');
            Assert.Equal("T97FIND1", row[3]);
            Assert.Equal(100m, decimal.Parse(row[14], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("3", row[33].Split('.')[0]);
            Assert.Equal("96101", sv.ZwrocArtykul("T97FIND1", 0, 0, false, 1, false).Split('|')[0]);
            Assert.Equal("", sv.ZwrocArtykul("T97NONE", 0, 0, false, 1, false));
            Assert.Equal(96101, sv.ZwrocArtykulKodKreskowy("5900000096101").Id);
            Assert.Equal(96101, sv.ZwrocArtykulNaPodstawieSymbolu("SYM96101", 96100).Id);
            Assert.Null(sv.ZwrocArtykulNaPodstawieSymbolu("SYM96101", 96199));
            Assert.Equal(96101, sv.ZwrocArtykulIdMBIZ("t97", "find1"));
            Assert.Equal("T97FIND1", sv.ZwrocArtykulId(96101)["prefiks_indeks"]);
            Assert.Equal(96102, SVArtykul.ZwrocArtykulRegenerowanyId(96101));
            Assert.Equal("96101", sv.ZwrocArtykulRegenerowany(96102, 0, 0, false, 1, false).Split('|')[0]);
            Assert.Equal(96101, sv.ZwrocArtId("5900000096101"));
        }
        [Fact]
        public void ArticleListPagesByKeysetAndSearchesByTextNumberAndKit()
        {
            for (int i = 0; i < 3; i++) Db.Article(96111 + i, "T98", "LIST" + i, 10m, 50m + i);
            Db.Exec("update artykul set nazwa = 'FILTR OLEJU T98' where art_id = 96112; update magazyn set stan_calkowity = 2 where art_id = 96113");
            Db.Exec("delete from artykul_numer where art_id = 96113; insert into artykul_numer (art_id, numer, rodzaj) values (96113, 'OEM96113', 2)");
            Db.Exec("delete from artykul_zestaw where zest_id = 96110; insert into artykul_zestaw (zest_id, art_id, ilosc) values (96110, 96111, 2), (96110, 96113, 1)");
            var sv = new SVArtykul();
            var ceny = new SVCeny();
            var prz = ceny.ZwrocPrzelicznikiPrefiks();
            var ke = ceny.ZwrocKursyExportoweDlaWalutySl();
            var kd = ceny.ZwrocKursyDetaliczneDlaWalutySl();
            Func<int, string, bool, string, TrybFiltrowaniaDanych, bool, string[]> page = (id, val, fwd, fts, tryb, niezerowe) =>
                sv.ZwrocArtykuly(id, 0, 'B', "prefiks_indeks", val, true, 2, 1, 1, 1, true, prz, ke, kd, niezerowe, false, "T98", false, "", fwd, fts, tryb, null);

            var first = page(0, "", true, "", TrybFiltrowaniaDanych.Brak, false);
            Assert.Equal(new[] { "T98LIST0", "T98LIST1" }, first.Select(r => r.Split('|')[3]));
            Assert.Equal(new[] { "T98LIST2" }, page(96112, "T98LIST1", true, "", TrybFiltrowaniaDanych.Brak, false).Select(r => r.Split('|')[3]));
            Assert.Equal(new[] { "T98LIST0", "T98LIST1" }, page(96113, "T98LIST2", false, "", TrybFiltrowaniaDanych.Brak, false).Select(r => r.Split('|')[3]));
            Assert.Equal("96112", page(0, "", true, "filtr oleju", TrybFiltrowaniaDanych.FTS, false).Single().Split('|')[0]);
            Assert.Equal("96113", page(0, "", true, "OEM96113", TrybFiltrowaniaDanych.OEM, false).Single().Split('|')[0]);
            Assert.Equal("96113", page(0, "", true, "", TrybFiltrowaniaDanych.Brak, true).Single().Split('|')[0]);

            var kit = sv.ZwrocListeSkladowychZestawu(96110, 1, 1, 1, prz, ke, kd, false);
            Assert.Equal(2, kit.Length);
            Assert.Contains(kit, r => r.Split('$')[1].StartsWith("96111|") && decimal.Parse(r.Split('$')[0]) == 2m);
            Assert.Empty(sv.ZwrocArtykulySzukaj(0, "%LIST%", 'B', "prefiks_indeks", true, 1, 1, 1, false, 0, prz, ke, kd, false, false));
        }
    }
}
