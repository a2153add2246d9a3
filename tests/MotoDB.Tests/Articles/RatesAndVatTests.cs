/*
 * Covers SVCeny's currency-rate lookups and VAT-rate dictionary, and ModyfikacjaCenDetalicznych
 * for retail prices. The rate test inserts dated tables of kinds B, P and K for currency 96 in
 * early January 2001, so lookup dates can hit a table, fall between tables or come before any of
 * them. The VAT and retail tests change shared rows or settings and put them back at the end.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class RatesAndVatTests
    {
        [Fact]
        public void RateTablesByKindAndDateAndNbpFromThePreviousBusinessDay()
        {
            // Rates are deleted before the tables they belong to.
            Db.Exec("delete from kurs where id_tabeli in (select id_tabeli from tabela_kursow where numer_tabeli like 'T96/%'); delete from tabela_kursow where numer_tabeli like 'T96/%'");
            // Each table gets a number built from T96/, kind and date, which is how the cleanup
            // above finds it, and holds one rate for currency 96.
            int Table(string rodzaj, string data, decimal kurs) {
                int id = Db.Scalar<int>("insert into tabela_kursow (rodzaj, numer_tabeli, data_obowiazywania) values (:rodzaj, :nr, :d) returning id_tabeli", new { rodzaj, nr = "T96/" + rodzaj + data, d = DateTime.Parse(data) });
                Db.Exec("insert into kurs (id_tabeli, nr_waluty, kurs) values (:id, 96, :kurs)", new { id, kurs });
                return id;
            }
            // B tables on the 2nd and 4th; b keeps the later id for the expected row below.
            Table("B", "2001-01-02", 4.1m); int b = Table("B", "2001-01-04", 4.2m);
            Table("P", "2001-01-04", 4.5m);
            Table("K", "2001-01-05", 3.9m); Table("K", "2001-01-08", 3.8m);
            var sv = new SVCeny();

            // For the 10th, the latest B table on or before it (the 4th) is chosen; rows read
            // currency|rate|table id|table number, and separator and trailing zeros are normalized
            // before comparing.
            Assert.Equal("96|4.2|" + b + "|T96/B2001-01-04", sv.ZwrocKursyExportoweDlaWaluty(new DateTime(2001, 1, 10)).Single().Replace(',', '.').Replace("4.200000", "4.2"));
            // On the 1st no B table exists yet, so currency 96 is absent.
            Assert.Empty(sv.ZwrocKursyExportoweDlaWaluty(new DateTime(2001, 1, 1)).Where(k => k.StartsWith("96|")));
            Assert.Contains("|T96/P2001-01-04", sv.ZwrocKursyDetaliczneDlaWaluty(new DateTime(2001, 1, 4)).Single());
            // Monday the 8th: Sunday is skipped and Saturday moves to Friday's table.
            Assert.Equal(3.9m, sv.ZwrocKursyNBPDlaWalutySl(new DateTime(2001, 1, 8))[96]);
            // On Tuesday the 9th, Monday's table of the 8th (3.8) is used.
            Assert.Equal(3.8m, sv.ZwrocKursyNBPDlaWalutySl(new DateTime(2001, 1, 9))[96]);
            // With null as the date, the newest B table (4.2) and P table (4.5) answer; kind N has
            // no table, giving 0.
            Assert.Equal(4.2m, sv.ZwrocKursWaluty(96, 'B', null));
            Assert.Equal(4.5m, sv.ZwrocKursDetalicznyDlaWaluty(96, null));
            Assert.Equal(0m, sv.ZwrocKursWaluty(96, 'N', null));
        }

        [Fact]
        public void VatRatesAreAddedEditedAndListed()
        {
            Db.Exec("delete from s_stawka_vat where oznaczenie like 'T96%'");
            var sv = new SVCeny();
            Assert.True(sv.ZapiszStawkeVat("N", "T", "T96a", 8, "B", "2"));
            int nr = Db.Scalar<int>("select nr_stawki_vat from s_stawka_vat where oznaczenie = 'T96a'");
            // The new rate takes the highest number in s_stawka_vat.
            Assert.Equal(nr, Db.Scalar<int>("select max(nr_stawki_vat) from s_stawka_vat"));
            // The dictionary is keyed by rate number and returns the percentage 8.
            Assert.Equal(8, sv.ZwrocStawkiVATSl()[nr]);
            // The edit sets active to N and the mark to T96b while the rate stays 8, as the listed
            // string below shows.
            Assert.True(sv.EdytujStawkeVat(nr, "N", "N", "T96b", "C", "3"));
            Assert.Equal("N", Db.Scalar<string>("select aktywna from s_stawka_vat where nr_stawki_vat = :nr", new { nr }));
            Assert.Contains(nr + "|T96b|8.00|N|0", sv.ZwrocSlownikVAT().Select(s => s.Replace(',', '.')));
            Assert.Contains(sv.ZaladujTabeleStawkiVAT().Rows.Cast<System.Data.DataRow>(), r => r["oznaczenie"].ToString() == "T96b");
            Db.Exec("delete from s_stawka_vat where nr_stawki_vat = :nr", new { nr });
        }
        [Fact]
        public void RetailPricesAreChangedByMarginKeepingTheMinimumMargin()
        {
            int waluta = new SVKursyWalut().ZwrocWaluteDomyslna();
            // Removes T9H articles from earlier runs, stock rows first.
            Db.Exec("delete from magazyn where art_id in (select art_id from artykul where prefiks = 'T9H'); delete from artykul where prefiks = 'T9H'");
            Db.Article(96601, "T9H", "A", 0, 10m); Db.Article(96602, "T9H", "B", 0, 10m); Db.Article(96603, "T9H", "C", 0, 10m);
            // 96601 and 96602 may be modified, 96603 may not; both modifiable articles have FIFO
            // 80, with last price 90 for 96601 and 50 for 96602.
            Db.Exec(@"update artykul set modyf_cen_det = 'T', nr_waluty_zbytu = :waluta where prefiks = 'T9H'; update artykul set modyf_cen_det = 'N' where art_id = 96603;
                      update magazyn set cena_zakupu_fifo = 80, cena_zakupu_ostatnia = 50 where art_id in (96601, 96602); update magazyn set cena_zakupu_ostatnia = 90 where art_id = 96601", new { waluta });
            // The minimum margin is kept as text so finally can write back exactly what was
            // stored.
            string stara = Db.Scalar<string>("select marza_minimalna::text from ustawienia");
            Db.Exec("update ustawienia set marza_minimalna = 20");
            try
            {
                var sv = new SVCeny();
                // A prefix that matches no article returns false.
                Assert.False(sv.ModyfikacjaCenDetalicznych(0, "T9HX", 2, 25, 1, 1, 0, false));
                // Last price 90 at 25% margin gives 120; 50 gives 66.67, under the floor 80 / 0.8 = 100, so it is skipped.
                Assert.True(sv.ModyfikacjaCenDetalicznych(0, "T9H", 2, 25, 1, 1, 0, false));
                Assert.Equal(120m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96601"));
                Assert.Equal(10m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96602"));
                // 96603 stays at 10 because its modyf_cen_det is N.
                Assert.Equal(10m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96603"));
                // Copy the floor price instead; a negative percent is a markup on cost (50 + 50%).
                Assert.True(sv.ModyfikacjaCenDetalicznych(0, "T9H", 2, 25, 1, 1, 1, false));
                // Worked: the floor 80 / (1 - 20%) = 100 is now written for 96602 instead of the
                // skip.
                Assert.Equal(100m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96602"));
                Assert.True(sv.ModyfikacjaCenDetalicznych(0, "T9H", 2, -50, 1, 1, 2, false));
                // Worked: 50 * 1.5 = 75 is written although it is below the floor of 100.
                Assert.Equal(75m, Db.Scalar<decimal>("select podstawowa_cena_zbytu from artykul where art_id = 96602"));
            }
            finally { Db.Exec("update ustawienia set marza_minimalna = :stara::numeric", new { stara }); }
        }
    }
}
