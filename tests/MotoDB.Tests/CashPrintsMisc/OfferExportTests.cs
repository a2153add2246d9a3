/*
 * Tests the offer export service, which turns articles, stock, prices, substitutes, discount
 * groups and exchange rates into pipe-separated text lines. Each test first calls Setup, which
 * deletes and reseeds a small fixed data set and returns a service built with a retail rate of 4
 * for the article's currency. Setup also removes any retail rate table left by an earlier run.
 * Most tests then change a few rows, call one export method, and compare the lines or the single
 * fields they expect.
 */
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class OfferExportTests
    {
        /// <summary>
        /// Every seeded key is Id or Id+1: Id+1 is the second article (prefix CPN) and also the
        /// number of the QOF currency that the exports ask for.
        /// </summary>
        const int Id = 99971;

        /// <summary>
        /// Each row is deleted before it is inserted, so a test can run again after a failed run
        /// and no test depends on the order the tests run in.
        /// </summary>
        static SVGenerowanieOferty Setup()
        {
            Db.Exec(@"delete from s_filia where filia_id=@id; insert into s_filia(filia_id,skrot,skrot_katalog) values (@id,'CPO','C71');
                delete from s_magazyn where nr_magazynu=@id; insert into s_magazyn(nr_magazynu,nazwa,filia_id,glowny_dla_filii) values (@id,'CPO',@id,'T');
                delete from s_prefiks where prefiks in ('CPO','CPN'); insert into s_prefiks(prefiks,oferowany) values ('CPO','T'),('CPN','N');
                delete from s_stawka_vat where nr_stawki_vat=@id; insert into s_stawka_vat values (@id,23,'A');
                delete from s_waluta where nr_waluty in (@id,@id+1) or symbol='QOF'; insert into s_waluta(nr_waluty,symbol,panstwo) values (@id,'QOE','Euro'),(@id+1,'QOF','Kraj');
                delete from artykul where art_id in (@id,@id+1); insert into artykul(art_id,prefiks,indeks,nazwa,nr_cyvedor,aktywny,rodzaj,podstawowa_cena_zbytu,nr_waluty_zbytu,nr_stawki_vat,oferowany)
                    values (@id,'CPO','O1','Oferowany','CY1','T','T',10,@id,@id,'T'),(@id+1,'CPN','N2','Nieoferowany','CY2','T','T',5,@id,@id,'T');
                delete from magazyn where art_id in (@id,@id+1); insert into magazyn(art_id,nr_magazynu,stan_calkowity,stan_rezerwacji,stan_wz) values (@id,@id,10,2,1),(@id+1,@id,3,0,0);
                delete from zamiennik where art_id in (@id,@id+1); insert into zamiennik(art_id,zam_id,typ) values (@id,@id+1,1);
                delete from s_grupa_rabatowa where nr_grupy_rabatowej=@id; insert into s_grupa_rabatowa(nr_grupy_rabatowej,nazwa,domyslny_rabat) values (@id,'Grupa CPO',12);
                delete from kurs where nr_waluty=@id+1; delete from tabela_kursow where numer_tabeli='CPO/P';
                delete from kurs where id_tabeli=@id; delete from tabela_kursow where id_tabeli=@id;", new { id = Id });
            // Retail rate of the article's currency 4: price 10 is 40 in PLN.
            return new SVGenerowanieOferty(new Dictionary<decimal, decimal>(), new Dictionary<decimal, decimal> { { Id, 4m } }, new Dictionary<string, decimal>());
        }

        [Fact]
        public void PriceAndStockOfferListsOfferedArticlesOfTheBranchMainWarehouse()
        {
            var sv = Setup();
            // Only the CPO article appears, because prefix CPN is seeded with oferowany 'N'. The
            // expected 7.0000 equals 10 - 2 - 1 from the seeded magazyn row, and the 40.00 is
            // price 10 times retail rate 4.
            Assert.Equal(new[] { "99971|40.00|7.0000|CY1" }, sv.DajOferteCenyStan("QOF", new[] { "CPO", "CPN" }, Id, true, false));
            // The symbol is matched regardless of case, and with the fourth argument false both
            // articles are listed.
            Assert.Equal(2, sv.DajOferteCenyStan("qof", new[] { "CPO", "CPN" }, Id, false, false).Length);
            // An unknown currency symbol gives null, not an empty array.
            Assert.Null(sv.DajOferteCenyStan("Q-F", new string[0], Id, false, false));
            // With an export rate of 4 for the requested currency, 40.00 PLN is offered as 10.00.
            var exported = new SVGenerowanieOferty(new Dictionary<decimal, decimal> { { Id + 1, 4m } }, new Dictionary<decimal, decimal> { { Id, 4m } }, new Dictionary<string, decimal>());
            // The first dictionary holds export rates keyed by currency number, and Id+1 is QOF.
            Assert.Equal(new[] { "99971|10.00|7.0000|CY1" }, exported.DajOferteCenyStan("QOF", new[] { "CPO" }, Id, true, false));
            // Each stock line carries the branch's skrot_katalog, C71 here, and the article's line
            // ends with the same available quantity of 7.
            var stany = sv.ZwrocStanyNaFiliach(new[] { "CPO" }, false, false);
            Assert.Contains("|C71", stany[0]);
            Assert.EndsWith("|7.0000", stany.Single(l => l.StartsWith("99971|")));
        }

        [Fact]
        public void ExportOfferGivesRetailPriceInRequestedCurrencyOfArticlesInStock()
        {
            var sv = Setup();
            // The article gets stan_mp 3, and the CPN article's stock is set to zero so that it
            // drops out of the in-stock export.
            Db.Exec("update artykul set stan_mp=3 where art_id=@id; update magazyn set stan_calkowity=0 where art_id=@id+1", new { id = Id });
            // The line holds prefix, indeks, name, 0, the retail price 10 x 4 = 40.00 and the
            // stan_mp value 3.
            Assert.Equal(new[] { "CPO|O1|Oferowany|0|40.00|3" }, sv.DajOferteCenyExpSkr(0, "QOF", new[] { "CPO", "CPN" }, false, Id, true, true));
            // An unknown symbol again gives null.
            Assert.Null(sv.DajOferteCenyExpSkr(0, "XXXX", new string[0], false, Id, false, false));

            // Special prices of the contractor's price list, divided by the export rate of the requested currency.
            Db.Exec(@"delete from cennik_kontrahenta where kontr_id=@id; insert into cennik_kontrahenta(kontr_id,art_id,cena,data_od,data_do)
                values (@id,@id,400,current_date - 1,current_date + 1),(@id,@id+1,9,current_date - 9,current_date - 2)", new { id = Id });
            // Both retail dictionaries are null here, and the special-price export still works
            // without them.
            var special = new SVGenerowanieOferty(new Dictionary<decimal, decimal> { { Id + 1, 4m } }, null, null);
            // The CPN article's price-list row ended two days ago and is left out. The 400 row,
            // divided by rate 4, gives 100.
            Assert.Equal(new[] { "CPO|O1|Oferowany|100|10.00" }, special.DajOferteCenySpecjalneExpSkr(Id, "QOF", new string[0], false, false, false));
        }

        [Fact]
        public void ArticleInStockInTwoWarehousesIsOfferedOnce()
        {
            var sv = Setup();
            // A second magazyn row puts the same article in stock in another warehouse.
            Db.Exec(@"update artykul set stan_mp=3 where art_id=@id; insert into magazyn(art_id,nr_magazynu,stan_calkowity,stan_rezerwacji,stan_wz) values (@id,@id+1,5,0,0);
                delete from cennik_kontrahenta where kontr_id=@id; insert into cennik_kontrahenta(kontr_id,art_id,cena,data_od,data_do) values (@id,@id,400,current_date - 1,current_date + 1)", new { id = Id });
            // With the second-last argument false, the trailing stan_mp field from the previous
            // test is absent. The two stock rows still give a single line.
            Assert.Equal(new[] { "CPO|O1|Oferowany|0|40.00" }, sv.DajOferteCenyExpSkr(0, "QOF", new[] { "CPO" }, false, Id, false, true));
            var special = new SVGenerowanieOferty(new Dictionary<decimal, decimal> { { Id + 1, 4m } }, null, null);
            // The special-price export also gives one line, even with two warehouse rows.
            Assert.Equal(new[] { "CPO|O1|Oferowany|100|10.00" }, special.DajOferteCenySpecjalneExpSkr(Id, "QOF", new[] { "CPO" }, false, false, true));
        }

        [Fact]
        public void ArticlesSubstitutesDiscountGroupsAndRetailRateAreExported()
        {
            var sv = Setup();
            // The out parameter returns the substitute lines along with the article lines.
            var art = sv.DajOferteArtykuly(new[] { "CPO" }, false, false, out string[] zam).Single().Split('|');
            // Fields 0, 2, 10 and 13 of the article line are its id, name, VAT rate and substitute
            // id.
            Assert.Equal("99971|Oferowany|23.00|99972", $"{art[0]}|{art[2]}|{art[10]}|{art[13]}");
            // A substitute line pairs the article id with the substitute's indeks.
            Assert.Equal(new[] { "99971|N2" }, zam);
            Assert.Equal(new[] { "99971|N2" }, sv.DajOferteZamienniki(new[] { "CPN" }));
            // The discount group line begins with number, name and default discount.
            Assert.Contains(sv.DajOferteGrupyRabatowe(), l => l.StartsWith("99971|Grupa CPO|12"));
            // An old retail table, so that it never stands for the current one in other tests.
            Db.Exec("insert into tabela_kursow(id_tabeli,rodzaj,numer_tabeli,data_obowiazywania) values (@id,'P','CPO/P','2000-01-03'); insert into kurs(id_tabeli,nr_waluty,kurs) values (@id,@id+1,4.2)", new { id = Id });
            // The rate is printed with six decimals, and the finally block removes the table even
            // when the assertion fails.
            try { Assert.Equal("N|QOF|Kraj|4.200000", sv.DajDaneKursoweCenyDetalicznej("QOF")); }
            finally { Db.Exec("delete from kurs where id_tabeli=@id; delete from tabela_kursow where id_tabeli=@id", new { id = Id }); }
            // QOE has no rate row, so the result is an empty string.
            Assert.Equal("", sv.DajDaneKursoweCenyDetalicznej("QOE"));
        }
    }
}
