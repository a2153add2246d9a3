/*
 * Checks the ProfiPower bonus from ProfiPowerRepository.GetProfiPowerValue. For each user entry,
 * in input order, the bonus is the quantity that user issued of motoprofit articles under the
 * given prefixes, times the article's motoprofit_bonus_war, less quantities removed by
 * corrections, within the entry's period. Users are matched by login, so the test sets login
 * pp98012.
 */
using System;
using System.Linq;
using SelroTro.MotoDB.ProfiPowerReport;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>ProfiPower salesperson bonus (user pp98012, prefix PP9).</summary>
    public class ProfiPowerTests
    {
        [Fact]
        public void BonusIsIssuedQuantityLessCorrectionsTimesTheArticleRateWithinThePromotion()
        {
            User(98012, "Handlowiec P98");
            Exec("update uzytkownik set login='pp98012' where uzyt_id=98012");
            Article(98121, "PP9");
            // Bonus rate of 2 per unit.
            Exec("update artykul set motoprofit='T', motoprofit_bonus_war=2 where art_id=98121");
            // Two issues by user 98012 on WZ 98121: 3 units on 2020-03-01 and 9 units on
            // 2021-04-01.
            Exec(@"delete from pozycja where poz_id in (98121,98122,98123); delete from dokument_mag where dokmag_id=98121;
                   insert into dokument_mag(dokmag_id,rodzaj,status) values (98121,'W','W');
                   insert into pozycja(poz_id,dokmag_id,art_id,ilosc,status,uzyt_id,data_modyfikacji) values
                     (98121,98121,98121,3,'O',98012,'2020-03-01'),(98123,98121,98121,9,'O',98012,'2021-04-01')");
            SaleDoc(98121, 'K', null, new DateTime(2020, 3, 5), 1);
            Exec("insert into pozycja(poz_id,doksp_id,art_id,ilosc,ilosc_przed,status,koryg_id) values (98122,98121,98121,1,3,'K',98121)");

            var repo = new ProfiPowerRepository();
            // The same login may appear twice with different periods, and each entry gets its own
            // result. The entry ending 2021-12-31 gives (3 + 9) x 2 - 4 = 20, and the unknown
            // login gets 0.
            var v = repo.GetProfiPowerValue(new[] { "PP9" }, new[] {
                new ProfiPowerUsers { UserName = "pp98012", StartDate = new DateTime(2020, 1, 1) },
                new ProfiPowerUsers { UserName = "pp98012", StartDate = new DateTime(2020, 1, 1), EndDate = new DateTime(2021, 12, 31) },
                new ProfiPowerUsers { UserName = "nobody98", StartDate = new DateTime(2020, 1, 1) } });
            // 3 issued x 2, less the correction from 3 to 1 (2 x 2); the later issue counts only in a longer period
            Assert.Equal(new[] { 2m, 20m, 0m }, v.Select(x => x.Bonus));
            Assert.Equal("pp98012", v[0].UserName);
            // A prefix with no matching articles still returns an entry, with bonus 0.
            Assert.Equal(0m, repo.GetProfiPowerValue(new[] { "XX9" }, new[] { new ProfiPowerUsers { UserName = "pp98012", StartDate = new DateTime(2020, 1, 1) } })[0].Bonus);
        }
    }
}
