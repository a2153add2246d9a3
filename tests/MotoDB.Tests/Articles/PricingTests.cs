/*
 * Checks the prices SVCeny puts on order lines for one test customer: retail and discounted price
 * with VAT, a margin floor, a customer special price, a substitute article, retail-only pricing
 * and recalculation. Customer builds the customer, a main warehouse for its branch and a 10%
 * discount for group 96501, then returns its kontrahent row, which the pricing calls take as
 * input. The tests create articles under prefix T9G and remove the warehouse in finally; the
 * second also adds a same-day rate table for the default currency and removes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Cls;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class PricingTests
    {
        /// <summary>Customer 96500 (branch 96500, main warehouse 96590) in the default currency, with its own discount row for group 96501.</summary>
        internal static DataRow Customer(int waluta)
        {
            // Every dependent row for 96500 is deleted before the inserts, so repeated runs start
            // from the same rows; warehouse 96590 is marked main for branch 96500 with
            // glowny_dla_filii T.
            Db.Exec(@"delete from kontrahent where kontr_id = 96500; delete from rabat where kontr_id = 96500; delete from s_magazyn where nr_magazynu = 96590; delete from kontr_min_marza where kontr_id = 96500; delete from cennik_kontrahenta where kontr_id = 96500;
                      insert into s_magazyn (nr_magazynu, filia_id, nazwa, glowny_dla_filii) values (96590, 96500, 'T96 main', 'T');
                      insert into kontrahent (kontr_id, skrot, nr_waluty, filia_id, wyliczanie_ujemnego_rabatu, skonto_internet, rodzaj_kraj)
                      values (96500, 'K96500', :waluta, 96500, 'B', 0, 'K');
                      insert into rabat (kontr_id, nr_grupy_rabatowej, rabat_procentowy) values (96500, 96501, 10)", new { waluta });
            // The row is read back into a DataTable because the pricing methods take the customer
            // as a DataRow, not as an id.
            var t = new DataTable();
            using (var c = new SVArtykul().GetConnectionPostG())
                new Devart.Data.PostgreSql.PgSqlDataAdapter("select * from kontrahent where kontr_id = 96500", c).Fill(t);
            return t.Rows[0];
        }

        [Fact]
        public void OrderLinesGetRetailAndDiscountedCustomerPriceWithVat()
        {
            int waluta = new SVKursyWalut().ZwrocWaluteDomyslna();
            var kontr = Customer(waluta);
            try
            {
                Db.Article(96501, "T9G", "P1", 0, 100m);
                Db.Article(96502, "T9G", "P2", 0, 100m);
                // nr_cyvedor is set to prefix plus index (T9GP1, T9GP2), which is how the order
                // lines below name articles; 96502 is made inactive.
                Db.Exec("update artykul set nr_grupy_rabatowej = 96501, nr_waluty_zbytu = :waluta, nr_cyvedor = prefiks_indeks where art_id in (96501, 96502); update artykul set aktywny = 'N' where art_id = 96502", new { waluta });
                // The third line names an article that does not exist.
                var lines = new List<CLZamowienie> { new CLZamowienie { NrCyvedor = "T9GP1" }, new CLZamowienie { NrCyvedor = "T9GP2" }, new CLZamowienie { NrCyvedor = "T9GNONE" } };
                new SVCeny().ZwrocCenyVatNew(lines, kontr);
                Assert.Equal(100m, lines[0].CenaDetaliczna);
                // Worked: retail 100 less the customer's 10% for group 96501 gives 90.
                Assert.Equal(90m, lines[0].CenaKontrahent);
                Assert.Equal(23m, lines[0].Vat);
                // The unknown article is marked with -2 in IloscSprzedazna instead of raising an
                // exception.
                Assert.Equal(-2m, lines[2].IloscSprzedazna);
                // The inactive article does not get the customer's discounted price.
                Assert.NotEqual(90m, lines[1].CenaKontrahent);
                // The article row for this customer carries the same prices: 14 retail, 38 discount %, 39 customer price.
                string[] row = new SVArtykul().ZwrocArtykul(96501, 96500, waluta, true, 96590, false).Split('|');
                Assert.Equal(new[] { 100m, 10m, 90m }, new[] { row[14], row[38], row[39] }.Select(v => decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture)));
            }
            finally { Db.Exec("delete from s_magazyn where nr_magazynu = 96590"); }
        }
        [Fact]
        public void MarginFloorSpecialPriceSubstituteRetailOnlyAndRecalculation()
        {
            int waluta = new SVKursyWalut().ZwrocWaluteDomyslna();
            var kontr = Customer(waluta);
            // Today's export table for the default currency (removed again below).
            int tab = Db.Scalar<int>("insert into tabela_kursow (rodzaj, numer_tabeli, data_obowiazywania) values ('B', 'T96', current_date) returning id_tabeli");
            Db.Exec("insert into kurs (id_tabeli, nr_waluty, kurs) values (:tab, :waluta, 1)", new { tab, waluta });
            try
            {
                foreach (var a in new[] { 96511, 96512, 96513, 96514 }) Db.Article(a, "T9G", "M" + a, 0, 100m);
                // All four articles are offered, in group 96501, with FIFO purchase price 85 in
                // the main warehouse; only 96514 has stock (5), and 96513 names 96514 as its
                // substitute. The customer gets a 20% minimum margin for the group and a special
                // price of 50 for 96512, valid from yesterday to tomorrow.
                Db.Exec(@"update artykul set nr_grupy_rabatowej = 96501, nr_waluty_zbytu = :waluta, nr_cyvedor = prefiks_indeks, oferowany = 'T' where art_id between 96511 and 96514;
                          insert into magazyn (art_id, nr_magazynu, cena_zakupu_fifo, stan_calkowity) select art_id, 96590, 85, 0 from artykul where art_id between 96511 and 96514;
                          update magazyn set stan_calkowity = 5 where art_id = 96514 and nr_magazynu = 96590;
                          update artykul set id_zastepnika = 96514 where art_id = 96513;
                          delete from kontr_min_marza where kontr_id = 96500; insert into kontr_min_marza (kontr_id, nr_grupy_rabatowej, min_marza) values (96500, 96501, 20);
                          delete from cennik_kontrahenta where kontr_id = 96500; insert into cennik_kontrahenta (kontr_id, art_id, cena, data_od, data_do) values (96500, 96512, 50, current_date - 1, current_date + 1)", new { waluta });
                var lines = new List<CLZamowienie> { new CLZamowienie { NrCyvedor = "T9GM96511" }, new CLZamowienie { NrCyvedor = "T9GM96512" }, new CLZamowienie { NrCyvedor = "T9GM96513" } };
                new SVCeny().ZwrocCenyVatNew(lines, kontr);
                // 10% discount gives 90, raised to FIFO 85 / (1 - 20%) = 106.25.
                Assert.Equal(106.25m, lines[0].CenaKontrahent);
                // A special price is not held to the margin.
                Assert.Equal(50m, lines[1].CenaKontrahent);
                // No stock of 96513 in the main warehouse: its substitute is priced instead.
                Assert.Equal("T9GM96514", lines[2].NrCyvedorZastepnika);

                // ZwrocCenyDetal takes no customer, so the line keeps the plain retail 100 with
                // VAT 23.
                var detal = new List<CLZamowienie> { new CLZamowienie { NrCyvedor = "T9GM96511" } };
                new SVCeny().ZwrocCenyDetal(detal);
                Assert.Equal(100m, detal[0].CenaKontrahent);
                Assert.Equal(23m, detal[0].Vat);

                var again = new List<CLZamowienie> { new CLZamowienie { NrCyvedor = "T9GM96511" }, new CLZamowienie { NrCyvedor = "T9GM96512" } };
                // With these arguments recalculation leaves 96511 at the discounted 90, not the
                // margin floor 106.25 that ZwrocCenyVatNew gave; the special price 50 still
                // applies, and with today's rate of 1 the PLN price equals the customer price.
                new SVCeny().PrzeliczCenyDlaKlienta(again, kontr, true, null);
                Assert.Equal(90m, again[0].CenaKontrahent);
                Assert.Equal(90m, again[0].CenaKontrPLN);
                Assert.Equal(50m, again[1].CenaKontrahent);
            }
            finally { Db.Exec("delete from kurs where id_tabeli = :tab; delete from tabela_kursow where id_tabeli = :tab; delete from s_magazyn where nr_magazynu = 96590", new { tab }); }
        }
    }
}
