using SelroTro.MotoDB.CEIDG;
using SelroTro.Ogolne;
using Stubs.Ceidg;
using Xunit;

namespace MotoDB.Tests.Contractors
{
    public class CeidgTests
    {
        [Fact]
        public void CompanyIsLookedUpByNipWithTheToken()
        {
            using (var ceidg = new CeidgStandIn("tok91"))
            {
                ceidg.Register("9100000001", new { id = "A1", nazwa = "Firma Testowa", adresDzialalnosci = new { miasto = "Opole", kod = "45-001" }, wlasciciel = new { nip = "9100000001" } });
                CLOgolne.CEIDGBaseURL = ceidg.BaseUrl;
                CLOgolne.CEIDGRequestURL = "/api/ceidg/v2/firmy?nip=";
                CLOgolne.CEIDGToken = "tok91";
                var firma = new CEIDGClass().GetCompany("9100000001");
                Assert.Equal("Firma Testowa", firma.nazwa);
                Assert.Equal("Opole", firma.adresDzialalnosci.miasto);
                Assert.Null(new CEIDGClass().GetCompany("9100000002"));
                // With a wrong token the lookup gives null, even for the registered NIP.
                CLOgolne.CEIDGToken = "bad";
                Assert.Null(new CEIDGClass().GetCompany("9100000001"));
            }
        }
    }
}
