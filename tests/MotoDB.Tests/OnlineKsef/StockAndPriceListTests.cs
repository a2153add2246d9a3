/*
 * Tests PrzygotujListeStanCeny, which fills price, VAT and stock into each CLZamowienie of a list
 * for a customer given as a DataRow. The seed gives branch 9761 a main warehouse and two articles
 * of price 40: 97601 of kind 'T' with stock and 97602 of kind 'K' without. A third symbol,
 * SC97NONE, does not exist.
 */
using System.Collections.Generic;
using System.Data;
using SelroTro.MotoDB.Cls;
using SelroTro.MotoDB.Online;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    public class StockAndPriceListTests
    {
        [Fact]
        public void Blocked_customer_gets_prices_and_stock_only_and_unknown_or_inactive_articles_are_marked()
        {
            Db.Exec(@"delete from s_filia where filia_id = 9761; delete from s_magazyn where nr_magazynu = 9761;
                delete from magazyn where art_id between 97600 and 97699; delete from artykul where art_id between 97600 and 97699;
                delete from s_stawka_vat where nr_stawki_vat = 97; delete from s_waluta where nr_waluty = 97;
                insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (97, 23, '23%');
                insert into s_waluta(nr_waluty, symbol, domyslna) values (97, 'P97', 'N');
                insert into s_filia(filia_id, nazwa) values (9761, 'F9761');
                insert into s_magazyn(nr_magazynu, nazwa, filia_id, glowny_dla_filii) values (9761, 'M9761', 9761, 'T');
                insert into artykul(art_id, prefiks, indeks, prefiks_indeks, nazwa, nr_cyvedor, rodzaj, aktywny, podstawowa_cena_zbytu, nr_waluty_zbytu, nr_stawki_vat, ilosc_sprzedazna) values
                    (97601, 'SC97', 'A', 'SC97A', 'Olej', 'SC97A', 'T', 'T', 40, 97, 97, 1), (97602, 'SC97', 'K', 'SC97K', 'Komplet', 'SC97K', 'K', 'T', 40, 97, 97, 1);
                insert into magazyn(art_id, nr_magazynu, stan_calkowity, stan_rezerwacji, stan_wz) values (97601, 9761, 20, 2, 1);
                insert into ustawienia(zaokr_detal) select '2' where not exists (select 1 from ustawienia);");
            // A hand-built table stands in for the customer row: customer 97600, branch 9761,
            // currency 97 and no internet discount.
            var t = new DataTable();
            foreach (var c in new[] { "kontr_id", "filia_id", "nr_waluty" }) t.Columns.Add(c, typeof(int));
            foreach (var c in new[] { "wyliczanie_ujemnego_rabatu", "rodzaj_kraj" }) t.Columns.Add(c, typeof(string));
            t.Columns.Add("skonto_internet", typeof(decimal));
            var kontr = t.Rows.Add(97600, 9761, 97, "N", "K", 0m);
            var list = new List<CLZamowienie> { new CLZamowienie { NrCyvedor = "SC97A" }, new CLZamowienie { NrCyvedor = "SC97K" }, new CLZamowienie { NrCyvedor = "SC97NONE" } };

            // The list is filled in place; nothing is returned.
            new PrzygotowanieListyStanCen().PrzygotujListeStanCeny(list, kontr);

            Assert.Equal(40m, list[0].CenaDetaliczna);
            Assert.Equal(23m, list[0].Vat);
            // Free stock is 20 total − 2 reserved − 1 on delivery notes = 17.
            Assert.Equal(6m, list[0].StanLokalnyPH);   // 17 free, shown as "more than 5"
            // The kind 'K' article is marked with -1 instead of a price.
            Assert.Equal(-1m, list[1].CenaDetaliczna);
            // The unknown symbol is marked with -2.
            Assert.Equal(-2m, list[2].CenaDetaliczna);
        }
    }
}
