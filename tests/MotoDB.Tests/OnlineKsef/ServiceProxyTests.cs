using System;
using System.Linq;
using System.Web.Services.Protocols;
using SelroTro.MotoDB.WSEnovaRef;
using SelroTro.MotoDB.WSMotoKlientRef;
using Stubs.WSEnova;
using Stubs.WSMotoKlient;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    /// <summary>The generated SOAP proxies, against the local stand-ins listening at the URLs of the settings.</summary>
    public class ServiceProxyTests
    {
        [Fact]
        public void WSMotoKlient_consignment_value_invoices_and_deleted_lines()
        {
            using (var ws = WSMotoKlientStandIn.StartAtSetting())
            {
                var proxy = new WSMotoKlient();
                var klient = ws.AddClient("F1", "9001", "pin");
                ws.PutOnConsignment("F1", "9001", "A100", 4, 12.5m);
                ws.PutOnConsignment("F1", "9001", "B200", 1, 3m);
                // The two consignment lines give 4 × 12.5 + 1 × 3 = 53, answered with two
                // decimals.
                Assert.Equal("53.00", proxy.ZwrocWartoscKomisu("F1", "9001", "pin"));

                string nr = "FK/1";
                klient.Faktury.Add((nr, 1, false));
                // An invoice is listed while not yet collected.
                var fa = proxy.ZwrocNiepobraneFakturyKomisowe("F1", "9001", "pin");
                Assert.Equal(nr, Assert.Single(fa).Split('|')[0]);
                // Confirming receipt removes the invoice from the next answer.
                proxy.PotwierdzenieOdbioruDokumentu(nr, "9001", "F1", "pin");
                Assert.Empty(proxy.ZwrocNiepobraneFakturyKomisowe("F1", "9001", "pin"));

                ws.DeleteFromConsignment("F1", "9001", "B200", 1);
                // A deleted line is reported once as "B200|0" and the next call is empty.
                Assert.Equal(new[] { "B200|0" }, proxy.ZwrocSkasowanePozycjeKomis("F1", "9001", "pin"));
                Assert.Empty(proxy.ZwrocSkasowanePozycjeKomis("F1", "9001", "pin"));

                // A wrong pin makes the call fail as a SoapException.
                Assert.Throws<SoapException>(() => proxy.ZwrocWartoscKomisu("F1", "9001", "wrong"));
            }
        }

        [Fact]
        public void WSMotoKlient_article_data_keeps_input_order_and_marks_unknown()
        {
            using (var ws = WSMotoKlientStandIn.StartAtSetting())
            {
                var proxy = new WSMotoKlient();
                ws.AddClient("F2", "9002", "p");
                ws.AddArticle(new WSMotoKlientStandIn.Article { Prefiks = "FEB", Indeks = "01079", Nazwa = "Filtr", CenaBrutto = 12.3m, ArtId = 5 });
                // Answers keep the order of the requested symbols.
                var r = proxy.ZwrocDaneArtykulu("9002", "F2", new[] { "XXX1", "FEB01079" });
                // The unknown symbol is answered with "-2|-2".
                Assert.Equal("-2|-2", r[0]);
                Assert.Equal(new[] { "FEB", "01079", "Filtr", "12.30" }, r[1].Split('|').Take(4));
                // A known article's answer has 11 fields, starting with prefix, index, name and
                // the price formatted to two decimals.
                Assert.Equal(11, r[1].Split('|').Length);
            }
        }

        [Fact]
        public void WSEnova_hands_over_contractor_and_documents()
        {
            using (var ws = WSEnovaStandIn.StartAtSetting("/srv/oferta"))
            {
                var proxy = new WSEnova();
                proxy.ReturnContractor("FIX9");
                proxy.ReturnWz(15);
                proxy.ReturnMinR(16);
                // Received records each call as a pair of name and argument, in call order.
                Assert.Equal(new[] { ("Contractor", "FIX9"), ("Wz", "15"), ("MinR", "16") }, ws.Received);
                // The path given at start is returned as is.
                Assert.Equal("/srv/oferta", proxy.TestPathOferta());
            }
        }
    }
}
