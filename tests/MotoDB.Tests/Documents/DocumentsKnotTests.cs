using System;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Models.Documents;
using Xunit;

namespace MotoDB.Tests.Documents
{
    /// <summary>Jobs of SVDokument files that wait for SVSprzedaz/SVPozycje and the rest of their knot to be in the default build.</summary>
    public class DocumentsKnotTests
    {
        static object Sql(string sql, params object[] p) => DocumentsTests.Sql(sql, p);
        static void Clean(string t, string c, int id) => DocumentsTests.Clean(t, c, id);

        [Fact]
        public void EditLockIsTakenOnceAndReleased()
        {
            var sv = new SVDokument();
            Clean("uzytkownik", "uzyt_id", 95001); Clean("dokument_sp", "doksp_id", 95001); Clean("dokument_mag", "dokmag_id", 95001);
            Sql("insert into uzytkownik(uzyt_id, nazwisko_imie) values (95001, 'Lock Holder')");
            Sql("insert into dokument_sp(doksp_id, numer, rodzaj, status) values (95001, 'T95/F/1', 'F', 'W')");
            Sql("insert into dokument_mag(dokmag_id, numer, rodzaj, status) values (95001, 'T95/W/1', 'W', 'Z')");

            Assert.Equal("", sv.ZablokujDokumentDoEdycji(95001, "F", 95001));
            Assert.Equal("Lock Holder", sv.ZablokujDokumentDoEdycji(95001, "F", 95002));
            Assert.Equal("ADMINISTRATOR", sv.ZablokujDokumentDoEdycji(95999, "F", 95001));
            // "W" is a warehouse kind: the lock goes on dokument_mag, not on the sales document with the same id.
            Assert.Equal("", sv.ZablokujDokumentDoEdycji(95001, "W", 95001));
            Assert.Equal(95001, Convert.ToInt32(Sql("select edycja_id from dokument_mag where dokmag_id = 95001")));

            sv.ZwolnijDokumentDoEdycji(95001, "F", false, 95001);
            Assert.Equal(DBNull.Value, Sql("select edycja_id from dokument_sp where doksp_id = 95001"));
            Assert.Equal("", sv.ZablokujDokumentDoEdycji(95001, "F", 95002));
        }

        [Fact]
        public void WzPrioritiesAreSavedAndListedAfterNone()
        {
            var sv = new SVDokument();
            Sql("delete from s_priorytet_wz where nazwa = 'T95-prio'");
            int id = sv.ZapiszPriorytet(5, "T95-prio", "opis");
            Assert.True(id > 0);
            var list = sv.ZwrocPriorytetyWz();
            Assert.Equal(0, list[0].PriorytetId);
            Assert.Equal("Brak", list[0].Nazwa);
            Assert.Contains(list, x => x.PriorytetId == id && x.Kolejnosc == 5);
        }

        [Fact]
        public void SecondPaymentMethodIsReplacedAndRemovedWithZero()
        {
            var sv = new SVDokument();
            Clean("dokument_sp_dod_sp_platnosci", "doksp_id", 95010);
            sv.ZapiszDodatkowaFormePlatnosci(95010, 3, 12m);
            sv.ZapiszDodatkowaFormePlatnosci(95010, 4, 20m);
            Assert.StartsWith("4|20", sv.ZwrocDodatkowaSposobPlatnosci(95010));
            sv.ZapiszDodatkowaFormePlatnosci(95010, 4, 0m);
            Assert.Null(sv.ZwrocDodatkowaSposobPlatnosci(95010));
        }

        [Fact]
        public void ScannedQuantityOfWzLineIsOverwritten()
        {
            var sv = new SVDokument();
            Clean("pozycja_skanowanie_wz", "poz_id", 95020);
            sv.DoliczArtykulNaLiscieZeskanowanychPozycjiWz(95020, 2m, 1);
            sv.DoliczArtykulNaLiscieZeskanowanychPozycjiWz(95020, 3m, 1);
            var scanned = sv.ZwrocIloscZeskanowanychDlaPozycjiWz(new[] { 95020, 95021 });
            Assert.Equal(3m, scanned.Single().ScannedQuantity);
        }

        [Fact]
        public void BasketGivesItsReservationAndOrderedFlag()
        {
            var sv = new SVDokument();
            Sql("delete from dokument_mag_koszyk where guid like 'T95-%'");
            Clean("dokument_mag", "dokmag_id", 95030); Clean("dokument_mag", "dokmag_id", 95031);
            Sql("insert into dokument_mag(dokmag_id, numer, rodzaj, status, znacznik_mag) values (95030, 'T95/X/1', 'X', 'Z', 0), (95031, 'T95/X/2', 'X', 'Z', 8)");
            Sql("insert into dokument_mag_koszyk(guid, dokmag_rez_id, kontr_id) values ('T95-a', 95030, 95003), ('T95-b', 95031, 95003)");

            Assert.Equal(95030, sv.ZwrocIdRezerwacjiNaPodstawieKoszykId("T95-a"));
            Assert.True(sv.ZwrocIdRezerwacjiNaPodstawieKoszykId("T95-b", out var rez, out var wz, out bool zamowione, out int kontr));
            Assert.False(zamowione); // bit 8: special reservation, not ordered
            Assert.Equal(95003, kontr);
            Assert.Null(sv.ZwrocIdRezerwacjiNaPodstawieKoszykId("T95-none"));
        }

        [Fact]
        public void WzLabelCarriesContractorAddressAndRoute()
        {
            var sv = new SVDokument();
            Clean("kontrahent", "kontr_id", 95004); Sql("delete from dokument_mag where numer = 'T95/W/3'");
            Sql("insert into kontrahent(kontr_id, skrot, nazwa, ulica_nr, kod, miejscowosc) values (95004, 'T95L', 'Label Sp.', 'Długa 1', '00-001', 'Warszawa')");
            Sql("insert into dokument_mag(numer, rodzaj, status, kontr_id, trasa_odbior) values ('T95/W/3', 'W', 'Z', 95004, 'TR1 10:00')");
            var d = sv.ZwrocDaneDlaEtykietyWz("T95/W/3");
            Assert.Equal("Label Sp.", d.NazwaKontrahenta);
            Assert.Equal("00-001", d.Kod);
            Assert.Equal("TR1 10:00", d.Trasa);
        }
    }
}
