using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class CashTests
    {
        const int Filia = 99301, Kasa = 99301, Uzyt = 99301;

        static void Setup()
        {
            Db.Exec(@"delete from kasa_pozycja where dok_id in (select dok_id from kasa_dokument where rap_id in (select rap_id from kasa_raport where kasa_id=@k));
                delete from kasa_dokument where rap_id in (select rap_id from kasa_raport where kasa_id=@k);
                delete from kasa_raport_wewnetrzny where rap_id in (select rap_id from kasa_raport where kasa_id=@k);
                delete from kasa_raport where kasa_id=@k;
                delete from s_filia where filia_id=@f; insert into s_filia(filia_id,num_id,skrot,kasa_id) values (@f,@f,'CPM',@k);
                delete from uzytkownik where uzyt_id=@u; insert into uzytkownik(uzyt_id,nazwisko_imie) values (@u,'Kasjer CPM');
                delete from dokumenty_numeracja where num_id=@f;
                insert into dokumenty_numeracja(rodzaj,format,zerowanie,numer,num_id) values ('U','RK {NR}/{RRRR}','N',0,@f),('Q','KP {NR}/{RRRR}','N',0,@f),('H','KW {NR}/{RRRR}','N',0,@f);",
                new { k = Kasa, f = Filia, u = Uzyt });
        }

        static int Dokument(SVKasa sv, int rap, char rodzaj, decimal wartosc, out string nr)
        {
            Assert.True(sv.ZapiszDokumentKasowy(rap, DateTime.Now, 0, Uzyt, rodzaj, Filia, false, 0, 0, 'W', "uw", out int dok, out nr));
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(dok, 0, "poz", wartosc, Uzyt, out _, out int pozNr));
            Assert.Equal(1, pozNr);
            return dok;
        }

        [Fact]
        public void DailyReportOpensClosesWithKpMinusKwReopensTodayAndRollsOverStale()
        {
            Setup();
            var sv = new SVKasa();
            Assert.Null(sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, false));
            var rap = sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0];
            int rapId = (int)rap["rap_id"];
            Assert.Equal($"RK 1/{DateTime.Now.Year}", rap["numer"]);

            Dokument(sv, rapId, 'P', 100m, out string kp);
            Dokument(sv, rapId, 'W', 30m, out string kw);
            Assert.Equal($"KP 1/{DateTime.Now.Year}|KW 1/{DateTime.Now.Year}", kp + "|" + kw);
            Assert.Equal(2, sv.ZwrocDokumentyKasowe(rapId, 0, 0, null, null).Rows.Count);

            Assert.True(sv.ZamknijRaportKasowy(rapId, Uzyt));
            Assert.Equal(70m, Db.Scalar<decimal>("select wart_zamkniecia from kasa_raport where rap_id=@rapId", new { rapId }));
            Assert.Single(sv.ZwrocRaportyKasowe('Z', Kasa).Rows);

            // Closed today: asking again reopens the same report.
            Assert.Equal(rapId, (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"]);
            Assert.Null(Db.Scalar<decimal?>("select wart_zamkniecia from kasa_raport where rap_id=@rapId", new { rapId }));

            // Open from an earlier day: it is closed and a new one starts from its closing value.
            Db.Exec("update kasa_raport set data_otwarcia = data_otwarcia - interval '1 day' where rap_id=@rapId", new { rapId });
            var nowy = sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0];
            Assert.NotEqual(rapId, (int)nowy["rap_id"]);
            Assert.Equal(70m, (decimal)nowy["wart_otwarcia"]);
            Assert.Equal("Z", Db.Scalar<string>("select stan from kasa_raport where rap_id=@rapId", new { rapId }));
            Assert.Equal(2, sv.ZwrocRaportyKasowe('W', Kasa).Rows.Count);
        }

        [Fact]
        public void DocumentLinesAreEditedDeletedAndDocumentCancelled()
        {
            Setup();
            var sv = new SVKasa();
            int rapId = (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"];
            int dok = Dokument(sv, rapId, 'P', 50m, out _);
            Assert.True(sv.ZapiszPozycjeDokumenuKasowego(dok, 0, "druga", 25m, Uzyt, out int poz2, out int nr2));
            Assert.Equal(2, nr2);
            Assert.Equal(75m, Db.Scalar<decimal>("select wartosc from kasa_dokument where dok_id=@dok", new { dok }));
            Assert.True(sv.EdytujPozycjeDokumentuKasowego(dok, poz2, "zmieniona", 5m, Uzyt, 0));
            Assert.Equal(55m, Db.Scalar<decimal>("select wartosc from kasa_dokument where dok_id=@dok", new { dok }));
            Assert.True(sv.UsunPozycjeDokumentuKasowego(poz2, dok, Uzyt, true));
            Assert.Single(sv.ZwrocPozycjeDokumentu(dok).Rows);
            Assert.True(sv.AktualizujUwagiDokKasowy(dok, "nowe uwagi", Uzyt));
            Assert.True(sv.UsunDokumentKasowy(dok, Uzyt, "pomylka"));
            Assert.Equal("S|pomylka", Db.Scalar<string>("select status_dok||'|'||uwagi from kasa_dokument where dok_id=@dok", new { dok }));
            // A cancelled document no longer counts in the closing value.
            Assert.True(sv.ZamknijRaportKasowy(rapId, Uzyt));
            Assert.Equal(0m, Db.Scalar<decimal>("select wart_zamkniecia from kasa_raport where rap_id=@rapId", new { rapId }));
        }

        [Fact]
        public void DocumentNeedsAnOpenReport()
        {
            Setup();
            Assert.False(new SVKasa().ZapiszDokumentKasowy(-5, DateTime.Now, 0, Uzyt, 'P', Filia, false, 0, 0, 'W', "", out _, out _));
        }

        [Fact]
        public void CashPrintsAreQueuedWithBranchUnlessStationIsMarked()
        {
            Setup();
            var sv = new SVKasa();
            int rapId = (int)sv.ZwrocOtwartyLubNowyRaport(Kasa, Filia, Uzyt, true).Rows[0]["rap_id"];
            Db.Exec("delete from kolejka_wydruku where dok_id=@rapId", new { rapId });
            Assert.True(sv.DrukujRaportKasowy(rapId, Uzyt, Filia, "PC-CPM"));
            Assert.True(sv.DrukujRaportKasowy(rapId, Uzyt, Filia, "PC-CPM|"));
            var rows = Db.Scalar<string>("select string_agg(pc_id||':'||coalesce(filia_id::text,'-')||':'||rodzaj_dokumentu||status, ',' order by druk_id) from kolejka_wydruku where dok_id=@rapId", new { rapId });
            Assert.Equal($"PC-CPM:{Filia}:UN,PC-CPM:-:UN", rows);
        }
    }
}
