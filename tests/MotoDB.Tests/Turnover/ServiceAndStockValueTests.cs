/*
 * Checks the SVObroty methods that store and read service and regeneration turnover
 * (obroty_uslugi, obroty_regeneracje) and warehouse values (magazyn_wartosc). The first test
 * builds a discounted invoice, a correction and a cancelled invoice, then expects the stored day
 * to hold services of 90 - 50 = 40 and regeneration of 36. The other two tests check how value
 * increases, receipt stock and locked days land in magazyn_wartosc.
 */
using System;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Service and regeneration turnover built from documents, and the daily warehouse value rows (branch 98002).</summary>
    public class ServiceAndStockValueTests
    {
        /// <summary>
        /// Branch, contractor and user share the id 98002.
        /// </summary>
        const int F = 98002, K = 98002;

        [Fact]
        public void ServiceAndRegenerationTurnoverIsBuiltFromInvoicesLessCorrectionsAndRead()
        {
            var day = new DateTime(2031, 2, 3);
            // Clears the day's rows so the sums start from zero.
            Exec("delete from obroty_uslugi where data = :day; delete from obroty_regeneracje where data = :day", new { day });
            Vat();
            User(K, "Opiekun U98");
            Contractor(K, "T98U", K);
            Article(98011, "US9", 'U');
            Article(98012, "RG9", 'K', manager: K);
            Article(98013, "TT9");
            // Skonto 10 takes 10% off every line of this invoice.
            SaleDoc(98011, 'F', K, day.AddHours(9), F, skonto: 10);
            Line(98011, 98011, 98011, 2, 50);    // service 100 less 10% = 90
            Line(98012, 98011, 98012, 1, 40);    // regeneration 40 less 10% = 36
            Line(98013, 98011, 98013, 1, 1000);  // goods: neither
            SaleDoc(98012, 'K', K, day.AddHours(10), F);
            // The correction lowers the service from 2 units to 1 at 50, with no discount on this
            // document.
            Line(98014, 98012, 98011, 1, 50, 'K', 2, 50);  // service corrected from 2 to 1: -50
            SaleDoc(98013, 'F', K, day.AddHours(11), F, status: 'S');
            Line(98015, 98013, 98011, 5, 50);    // cancelled document: not counted

            var sv = new SVObroty();
            Assert.True(sv.ZapiszObrotyRegeneracjeUslugi(day));
            // Gross values are net x 1.23: 40 gives 49.2 and 36 gives 44.28.
            Assert.Equal(new[] { 40m, 49.2m }, sv.ZwrocObrotyUslugiSuma(day, day, F, 0, 0, null));
            Assert.Equal(new[] { 36m, 44.28m }, sv.ZwrocObrotyRegeneracjeSuma(day, day, F, 1, 0, K));
            // Passing 2 in place of 1 yields zeros for the same regeneration turnover.
            Assert.Equal(new[] { 0m, 0m }, sv.ZwrocObrotyRegeneracjeSuma(day, day, F, 2, 0, null));
            Assert.Equal(new[] { 36m, 44.28m }, sv.ZwrocObrotyRegeneracjeSzczegoly(day, day, K, "RG9", F, 0, K, null));
            // An empty prefix does not restrict the details, while XX9 on the next line matches
            // nothing.
            Assert.Equal(new[] { 40m, 49.2m }, sv.ZwrocObrotyUslugiSzczegoly(day, day, K, "", F, 0, 0, K));
            Assert.Equal(new[] { 0m, 0m }, sv.ZwrocObrotyUslugiSzczegoly(day, day, K, "XX9", F, 0, 0, null));

            // A second run replaces the day's rows.
            Assert.True(sv.ZapiszObrotyRegeneracjeUslugi(day));
            // The total is still 40, not 80, so the second run replaced the rows rather than
            // adding to them.
            Assert.Equal(40m, Scalar<decimal>("select sum(netto) from obroty_uslugi where data = :day and filia_id = :F", new { day, F }));
        }

        [Fact]
        public void WarehouseValueGrowsFromThePreviousDayAndTakesReceiptStock()
        {
            const int mag = 98002;
            var day = new DateTime(2031, 3, 5);
            Exec("delete from magazyn_wartosc where nr_magazynu = :mag", new { mag });
            // The previous day's value is 1000 net over 50 units.
            Exec("insert into magazyn_wartosc(data,filia_id,nr_magazynu,netto,ilosc) values (:d,:F,:mag,1000,50)", new { d = day.AddDays(-1), F, mag });
            var sv = new SVObroty();
            Assert.True(sv.ZapiszPrzyrostWartosciMagazynu(F, mag, 100, 5, day));
            // Again for the same day: still the previous day's total plus this increase.
            Assert.True(sv.ZapiszPrzyrostWartosciMagazynu(F, mag, 10, 1, day));
            // 1010 = 1000 + 10 and 51 = 50 + 1: the 100 / 5 increase from the first call is not
            // kept.
            Assert.Equal(new[] { 1010m, 51m, 0m, 0m }, sv.ZwrocMagazynNetto(day, F, mag));
            // Only one row exists for the day after both calls.
            Assert.Equal(1, Scalar<int>("select count(*) from magazyn_wartosc where nr_magazynu = :mag and data = :day", new { mag, day }));
            // The initial value is read as text at index 1; a warehouse without rows gives "0".
            Assert.Equal("1000.00", sv.ZwrocWartoscPoczatkowaMagazynu(mag)[1].Replace(',', '.'));
            Assert.Equal("0", sv.ZwrocWartoscPoczatkowaMagazynu(mag + 1)[1]);

            // Stock on receipts (price x rate rounded, times quantity on stock) plus V/C documents without a sale.
            Exec(@"delete from pozycja where dokmag_id in (98021, 98022); delete from dokument_mag where dokmag_id in (98021, 98022);
                   insert into dokument_mag(dokmag_id,rodzaj,status,filia_id,kurs) values (98021,'P','W',:F,4),(98022,'V','W',:F,1);
                   insert into pozycja(poz_id,dokmag_id,art_id,ilosc,ilosc_na_stanie,cena,status,nr_magazynu_poz) values
                     (98021,98021,98013,5,3,1.234,'O',:mag),(98022,98021,98013,1,0,9,'O',:mag),(98023,98022,98013,2,0,7,'O',:mag)", new { F, mag });
            Assert.True(sv.ZapiszWartoscMagazynuZDok(day, F, mag));
            // At rate 4 the receipt price 1.234 x 4 = 4.936 rounds to 4.94, and times 3 on stock
            // gives 14.82. The line with nothing on stock adds 0, and the V document adds 2 x 7 =
            // 14. That totals 28.82 over 3 + 2 = 5 units, stored next to the 1010 / 51 increase.
            Assert.Equal(new[] { 1010m, 51m, 28.82m, 5m }, sv.ZwrocMagazynNetto(day, F, mag));
            // A warehouse with no such documents returns false.
            Assert.False(sv.ZapiszWartoscMagazynuZDok(day, F, mag + 1));
        }

        [Fact]
        public void DailyWarehouseIncreaseIsReceiptsLessSoldCostAndLockedDaysReturnMinusOne()
        {
            const int fil = 98005;
            var day = new DateTime(2031, 3, 9);
            Vat();
            Article(98021, "WA9");
            // Receipt of 3 units at 4, with 2 still on stock, dated the same day.
            Exec(@"delete from pozycja_zrodlo where poz_id = 98025; delete from pozycja where dokmag_id = 98025; delete from dokument_mag where dokmag_id = 98025;
                   insert into dokument_mag(dokmag_id,rodzaj,status,filia_id,kurs,data_wystawienia) values (98025,'P','W',:fil,1,:day);
                   insert into pozycja(poz_id,dokmag_id,art_id,ilosc,ilosc_na_stanie,cena,status,nr_magazynu_poz) values (98024,98025,98021,3,2,4,'O',1)", new { fil, day });
            SaleDoc(98025, 'F', null, day, fil);
            Line(98025, 98025, 98021, 1, 10, zakup: 3);
            Exec("update dokument_sp set data_wprowadzenia = :day where doksp_id = 98025; insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (98025, 98024, 1)", new { day });
            // With no magazyn_wartosc rows for the branch, the day is not locked at first.
            Exec("delete from magazyn_wartosc where filia_id = :fil", new { fil });

            var sv = new SVObroty();
            // 8 and 2 match 3 x 4 received less the one sold unit at its receipt price of 4, and 3
            // - 1 units.
            Assert.Equal(new[] { 8m, 2m }, sv.ZwrocPrzyrostWartosciMagazynu(day, fil, 1));
            // A row marked tylkoodczyt 'T' for the day makes the method return just -1.
            Exec("insert into magazyn_wartosc(data,filia_id,nr_magazynu,tylkoodczyt) values (:day,:fil,1,'T')", new { day, fil });
            Assert.Equal(new[] { -1m }, sv.ZwrocPrzyrostWartosciMagazynu(day, fil, 1));
        }
    }
}
