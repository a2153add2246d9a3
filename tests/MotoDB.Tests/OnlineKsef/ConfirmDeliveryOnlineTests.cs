/*
 * Checks that ConfirmDeliveryOnlineService writes endpoint JSON only into dostawca_online rows
 * that already exist for a supplier and branch, and that it rejects text that isn't JSON.
 */
using SelroTro.MotoDB.ExternalServices.ConfirmDeliveryOnline;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    public class ConfirmDeliveryOnlineTests
    {
        [Fact]
        public void Endpoints_are_stored_per_supplier_and_branch_and_never_inserted()
        {
            Db.Exec("delete from dostawca_online where kontr_id in (97001, 97002)");
            // Rows exist only for supplier 97001, so the save for 97002 has nothing to update and,
            // as asserted below, no row is added.
            Db.Exec("insert into dostawca_online(kontr_id, filia_id) values (97001, 1), (97001, 2)");
            var svc = new ConfirmDeliveryOnlineService();
            svc.SaveEndpoints("{\"WS1\": \"http://127.0.0.1/a\"}", 97001, 2);
            svc.SaveEndpoints("{\"WS1\": \"x\"}", 97002, 1);

            Assert.Contains("http://127.0.0.1/a", svc.GetEndpoints(97001, 2));
            Assert.Null(svc.GetEndpoints(97001, 1));
            Assert.Null(svc.GetEndpoints(97002, 1));
            Assert.Equal("http://127.0.0.1/a", Db.Scalar<string>("select dostawa_online_adresy->>'WS1' from dostawca_online where kontr_id=97001 and filia_id=2"));
            // Text that isn't valid JSON makes the save throw.
            Assert.Throws<System.Exception>(() => svc.SaveEndpoints("not json", 97001, 1));
        }
    }
}
