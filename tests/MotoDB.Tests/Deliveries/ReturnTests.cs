using System;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Deliveries.Db;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Returns to the supplier (WzD 'V') and booking a prepared return as a supplier correction.</summary>
    public class ReturnTests
    {
        [Fact]
        public void ReturnReservesStockFromTheReceiptAndIsIssuedThenBooked()
        {
            Branch(); Article(98501);
            int pz = Received(out _, Line(98501, 5, 10m));
            int pozPz = Scalar<int>("select poz_id from pozycja where dokmag_id = :pz", new { pz });
            var sv = new SVDostawa();
            string draft = sv.ZapiszNoweWzDZwrot(Kontr, 0, 0, "zwrot", 'N', 1, 1, -1, Uzyt, Filia, Mag, "", 0, "FV/985", false, out int wzd);
            Assert.True(wzd > 0, Err("ZapiszNoweWzD_Zwrot"));
            Assert.Equal("V985 PRZYGOTOWANIE", draft);
            int poz = sv.UtworzPozycjeZwrotu(98501, pozPz, DateTime.Today, 2, 10m, 985, Uzyt, Mag, wzd, "", Kontr, 0);
            Assert.True(poz > 0, Err("UtworzNowaPozycjeZwrotu"));
            Assert.Equal("2", Scalar<string>("select trim_scale(stan_wz)::text from magazyn where mag_id = 98501"));
            Assert.Equal(pozPz, Scalar<int>("select pz_id from pozycja_zrodlo where poz_id = :poz", new { poz }));
            Assert.Equal(0, sv.UtworzPozycjeZwrotu(98501, pozPz, DateTime.Today, 4, 10m, 985, Uzyt, Mag, wzd, "", Kontr, 0));   // only 3 are free

            Assert.Equal("V985 1", sv.WydrukujUtworzWZdlaZwrotu(wzd, Uzyt, "PC985", Filia, false, "zw", Kontr, 'N', Mag, false, 0, 1, false, out int wz));
            Assert.Equal("V|20", Scalar<string>("select rodzaj || '|' || trim_scale(netto) from dokument_mag where dokmag_id = :wz", new { wz }));
            Assert.Equal(0, Scalar<int>("select count(*) from dokument_mag where dokmag_id = :wzd", new { wzd }));

            int przyg = Scalar<int>(@"insert into dokument_sp (kontr_id, numer, rodzaj, status, filia_id, nr_waluty, kurs, skonto, uwagi, drukowanie_uwag, elektroniczny, wartosc_faktury, nr_fakt_dostawcy, nr_sposobu_platnosci, numerksef)
                values (98500, 'Z PRZYGOTOWANIE', 'Z', 'Z', 985, 1, 1, 0, '', 'N', 'N', 0, 'KOR/985', 98500, 'KSEF-Z') returning doksp_id");
            Exec("update pozycja set doksp_id = :przyg where poz_id = :poz", new { przyg, poz });
            int kor = sv.ZapiszDokumentZwrotu(przyg, Uzyt, "PC985", 0, false);
            Assert.True(kor > 0, Err("ZapiszDokumentZwrotu"));
            Assert.Equal("Z985 1|W|KSEF-Z|20", Scalar<string>("select numer || '|' || status || '|' || numerksef || '|' || trim_scale(netto) from dokument_sp where doksp_id = :kor", new { kor }));
            Assert.Equal(kor, Scalar<int>("select doksp_id from pozycja where poz_id = :poz", new { poz }));
            Assert.Equal(1, Scalar<int>("select count(*) from wierzytelnosc where doksp_id = :kor", new { kor }));
        }
    }
}
