/*
 * Checks the stock snapshot prepared for MCO. Each run compares current available stock with the
 * last baseline and lists only articles whose figure changed, starting from the reset done in
 * Prepare. Sent filters the pending list to codes starting W6I9601, sorted. The second test uses
 * the GUID flow, where the baseline moves only after a send is confirmed.
 */
using System;
using System.Linq;
using SelroTro.MotoDB.AktualizacjaStanowMCO;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Online stock snapshot for MCO: branch 96, warehouse 962, articles 96011..96013 (cyvedor W6C...).
    public class StockSnapshotMcoTests
    {
        static void Prepare()
        {
            Db.Branch(96, 962, "K96", "T");
            Db.Article(96011, 962, 10, cyvedor: "W6C11");
            Db.Article(96012, 962, 3, cyvedor: "W6C12");
            Db.Article(96013, 962, 0, cyvedor: "W6C13");
            Db.Exec("update magazyn set stan_rezerwacji = 2, stan_wz = 1 where mag_id = 96011");
            // FullReset empties the baseline, so the first run compares against nothing.
            new AktulizacjaStanowMCORepo().FullReset();
        }

        static OfertaMCO[] Sent() => new AktulizacjaStanowMCORepo().ZwrocDaneDoAktualizacji().Where(o => o.cyvedor.StartsWith("W6I9601")).OrderBy(o => o.cyvedor).ToArray();

        [Fact]
        public void AktualizujDane_FirstRunSendsPositiveStock_LaterRunsOnlyChanges()
        {
            Prepare();
            var repo = new AktulizacjaStanowMCORepo();
            repo.AktualizujDane();
            var first = Sent();
            // The sent figure is total less reserved less issued: 10 - 2 - 1 = 7; 96013, at 0, is
            // left out.
            Assert.Equal(new[] { "W6I96011|7|K96", "W6I96012|3|K96" }, first.Select(o => $"{o.cyvedor}|{o.stan}|{o.magazyn}"));
            Assert.True(first[0].now > DateTime.Now.AddMinutes(-10));

            // 96011 drops below zero (sent as 0), 96013 gets stock, 96012 unchanged
            Db.Exec("update magazyn set stan_rezerwacji = 20 where mag_id = 96011; update magazyn set stan_calkowity = 4 where mag_id = 96013");
            repo.AktualizujDane();
            // 10 - 20 - 1 = -11 goes out as 0, and 96013's new 4 is listed.
            Assert.Equal(new[] { "W6I96011|0", "W6I96013|4" }, Sent().Select(o => $"{o.cyvedor}|{o.stan}"));

            repo.AktualizujDane();
            // Nothing changed since the last run, so nothing is pending.
            Assert.Empty(Sent());
        }

        [Fact]
        public void GuidFlow_KeepsBaselineUntilSendIsConfirmed()
        {
            Prepare();
            var repo = new AktulizacjaStanowMCORepoGuid();
            repo.PrepareForSend();
            Assert.Equal(2, Sent().Length);
            // The last change date is set by PrepareForSend.
            Assert.True(repo.GetLastChangeDate() > DateTime.Now.AddMinutes(-10));

            repo.ResetWhenGiudoNotOK();   // send failed: same data again
            repo.PrepareForSend();
            Assert.Equal(2, Sent().Length);

            repo.ResetWhenGiudOK();       // send accepted: it becomes the baseline
            repo.PrepareForSend();
            Assert.Empty(Sent());
            repo.ResetWhenGiudoNotOK();
        }
    }
}
