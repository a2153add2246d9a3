/*
 * Runs MotoProfitUpdate against contracts registered on an API object under the fiks number that
 * SVKontrahent.LoadFiksForMotoProfit returns, then checks the contractor fields and the history
 * reports of SVRaport. Setup gives contractor 98011 an online supplier in a head-office branch
 * with main fiks FIKS98 and an open SILVER history row, while 98010 starts with no segment.
 * Contracts carry the contractors' NIP values: 98010 should become GOLD x1.5 and 98011 should move
 * from SILVER to PLATINUM.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.MotoProfit;
using Stubs.MotoProfit;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>MotoProfit loyalty programme: contracts fetched from the (stand-in) contracts API and the history reports (contractors 98010-98011).</summary>
    public class MotoProfitTests
    {
        [Fact]
        public void ContractsFromTheApiSetSegmentAndMultiplierAndKeepHistory()
        {
            const int K = 98010;
            Contractor(K, "T98M");
            Contractor(K + 1, "T98N");
            // Both contractors get distinct nipx values, and the history of 98011 is reset to a
            // single SILVER row from 2020.
            Exec(@"update kontrahent set nipx='98NIP10', motoprofitsegment=null, motoprofitmnoznik=null where kontr_id=:K;
                   update kontrahent set nipx='98NIP11', mpf='T', motoprofitsegment='SILVER', motoprofitmnoznik=1 where kontr_id=:K1;
                   delete from kontrahent_motoprofit_historia where kontr_id in (:K,:K1);
                   insert into kontrahent_motoprofit_historia(kontr_id,data_od,segmentmotoprofit,mnoznikmotoprofit) values (:K1,'2020-01-01','SILVER',1);
                   delete from dost_online_numery where fiks='FIKS98'; delete from dostawca_online where dos_id=98010;
                   delete from s_filia where filia_id=98010; insert into s_filia(filia_id,centrala) values (98010,'T');
                   insert into dostawca_online(dos_id,kontr_id,filia_id) values (98010,:K1,98010);
                   insert into dost_online_numery(dos_id,fiks,glowne) values (98010,'FIKS98','T')", new { K, K1 = K + 1 });
            var fiks = new SVKontrahent().LoadFiksForMotoProfit();
            // The API base address comes from the MotoProfitBaseURL app setting; the object is
            // disposed only after the update has run.
            using (var api = new MotoProfitStandIn(ConfigurationManager.AppSettings["MotoProfitBaseURL"]))
            {
                api.Register(fiks, new { SerwisNIP = "98NIP10", SerwisNazwa = "Warsztat", Segment = "GOLD", Przelicznik = 1.5m, NrUmowy = "U1" });
                api.Register(fiks, new { SerwisNIP = "98NIP11", Segment = "PLATINUM", Przelicznik = 2m });
                new MotoProfitUpdate().UpdateMotoProfit();
            }
            // Contractor 98010 now reads GOLD with multiplier 1.5, which the concatenation shows
            // as 1.5000.
            Assert.Equal("GOLD|1.5000", Scalar<string>("select motoprofitsegment||'|'||motoprofitmnoznik from kontrahent where kontr_id=:K", new { K }));
            var sv = new SVRaport();
            // From 2019, the history of 98011 lists the closed SILVER row first, then the open
            // PLATINUM row with no data_do.
            var hist = sv.GetContractorMotoProfitHistory(K + 1, new DateTime(2019, 1, 1));
            Assert.Equal(new[] { "SILVER", "PLATINUM" }, hist.Rows.Cast<DataRow>().Select(r => (string)r["segmentmotoprofit"]));
            Assert.False(hist.Rows[0].IsNull("data_do"));
            Assert.True(hist.Rows[1].IsNull("data_do"));
            // A start date after today returns nothing, even though the PLATINUM row is still
            // open.
            Assert.Empty(sv.GetContractorMotoProfitHistory(K + 1, DateTime.Today.AddDays(1)).Rows.Cast<DataRow>());
            // Across all contractors, two of the rows returned for the last hour belong to 98010
            // and 98011.
            Assert.Equal(2, sv.GetAllContractorsMotoProfitHistory(DateTime.Today.AddHours(-1)).Rows.Cast<DataRow>().Count(r => (int)r["kontr_id"] >= K && (int)r["kontr_id"] <= K + 1));
        }
    }
}
