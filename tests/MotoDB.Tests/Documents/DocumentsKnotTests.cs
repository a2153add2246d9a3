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

        // A contractor, an article in warehouse 95 and an invoice (F, 95xx1) with its WZ (95xx1) carrying one line of 2 x 10.00.
        static int Setup(int k, decimal purchase = 6m, string docelowo = "F")
        {
            foreach (var t in new[] { "dokument_sp", "dokument_mag", "pozycja", "magazyn" }) Clean(t, t == "magazyn" ? "art_id" : "kontr_id", k);
            Clean("kontrahent", "kontr_id", k); Clean("artykul", "art_id", k);
            Sql("insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (95, 23, 'T95') on conflict do nothing");
            Sql("insert into s_magazyn(nr_magazynu, filia_id, nazwa) values (95, 95, 'Mag T95') on conflict do nothing");
            Sql("insert into s_waluta(nr_waluty, symbol) values (95, 'T95') on conflict do nothing");
            Sql("insert into kontrahent(kontr_id, skrot, nazwa, fiks, nr_waluty, termin_platnosci) values (:p0, 'T95K' || :p0, 'Kontrahent ' || :p0, 'F' || :p0, 1, 14)", k);
            Sql("insert into artykul(art_id, prefiks, indeks, nazwa, rodzaj) values (:p0, 'T95', 'A' || :p0, 'Art ' || :p0, 'T')", k);
            Sql("insert into magazyn(art_id, nr_magazynu, stan_calkowity) values (:p0, 95, 10)", k);
            Sql("insert into dokument_sp(doksp_id, kontr_id, kontr_skrot, numer, rodzaj, status, data_wystawienia, nr_waluty, netto, vat, kurs, filia_id, uwagi) values (:p0, :p0, 'T95K' || :p0, 'T95/F/' || :p0, 'F', 'W', '2026-03-05', 95, 20, 4.6, 1, 95, 'T95 list')", k);
            Sql("insert into dokument_mag(dokmag_id, kontr_id, kontr_skrot, numer, rodzaj, status, data_wystawienia, nr_waluty, netto, vat, kurs, filia_id, nr_magazynu, docelowo) values (:p0, :p0, 'T95K' || :p0, 'T95/WZ/' || :p0, 'W', 'Z', '2026-03-04', 95, 20, 4.6, 1, 95, 95, :p1)", k, docelowo);
            return Convert.ToInt32(Sql(@"insert into pozycja(doksp_id, dokmag_id, art_id, kontr_id, nr_magazynu_poz, ilosc, cena, nr_stawki_vat, status, zrodlo, docelowo, srednia_cena_zakupu)
                values (:p0, :p0, :p0, :p0, 95, 2, 10, 95, 'O', 'W', :p1, :p2) returning poz_id", k, docelowo, purchase));
        }

        [Fact]
        public void DocumentListGivesRowsContractorDataAndTotals()
        {
            var sv = new SVDokument();
            Setup(95101);
            Sql("insert into dokument_sp(kontr_id, numer, rodzaj, status, data_wystawienia, nr_waluty, netto, vat, kurs, filia_id) values (95101, 'T95/F/x', 'F', 'W', '2026-04-05', 95, 5, 1, 1, 95)");
            var rows = sv.ZaladujDokumentySpMag(95101, "'F'", "", 0, true, 10, "", "", 0, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), 0, "", 0, false);
            Assert.Equal(2, rows.Length);
            Assert.StartsWith("T95/F/95101|", rows[0]);
            Assert.Equal("ZLICZ|1|20.00|20.00|4.6000", rows[1].Replace(',', '.'));
            // Without a contractor each row carries the contractor's data after {<->}.
            var all = sv.ZaladujDokumentySpMag(0, "'F'", "", 0, true, 10, "", "", 95, DateTime.MinValue, DateTime.MinValue, 0, "T95 list", 0, false);
            Assert.Contains(all, r => r.StartsWith("T95/F/95101|") && r.Contains("{<->}T95K95101|95101|"));
        }

        [Fact]
        public void DocumentHeaderAndLinesWithMarginsAreLoaded()
        {
            var sv = new SVDokument();
            Setup(95102);
            var ds = sv.ZaladujNaglowekDokumentuSpMag_Id(95102, "F", out string korygowana);
            Assert.Equal("T95/F/95102", ds.Tables["tabDokSp"].Rows[0]["numer"]);
            Assert.Equal("T95/WZ/95102", ds.Tables["tabDokMag"].Rows[0]["numer"]);
            var line = sv.ZaladujPozycjeDokumentu(95102, "F", "").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(6m, Convert.ToDecimal(line["cena_zakupu"]));
            Assert.Equal(40m, Convert.ToDecimal(line["margin_with_discount"]));
            Assert.Equal(66.67m, Convert.ToDecimal(line["markup_with_discount"]));
            Assert.Equal(8m, Convert.ToDecimal(line["margin_worth_with_discount"]));
            Assert.Equal("Mag T95", line["nazwa_mag"]);
            // The WZ gives the same line through dokmag_id.
            Assert.Single(sv.ZaladujPozycjeDokumentu(95102, "W", "").Rows);
        }

        [Fact]
        public void PrintStateMovesFromNewToOriginalToCopyAndQueues()
        {
            var sv = new SVDokument();
            Setup(95103);
            Clean("kolejka_wydruku", "dok_id", 95103);
            Assert.Equal("O", sv.ZmienStanWydrukuDok(95103, false, true, 95103, "PC95", "", "", 95));
            Assert.Equal("K", sv.ZmienStanWydrukuDok(95103, false, true, 95103, "PC95", "", "", 95));
            Assert.Equal("A", sv.ZmienStanWydrukuDok(95103, false, false, 95103, "PC95", "", "", 95));
            Assert.Equal("A", Sql("select stan_wydrukowania from dokument_sp where doksp_id = 95103"));
            Assert.Equal(3L, Sql("select count(*) from kolejka_wydruku where dok_id = 95103 and pc_id = 'PC95'"));
            sv.WydrukujOryginal(95103, "PC95", 95, 0, "F", "", 95103, "");
            Assert.Equal(95103, Convert.ToInt32(Sql("select uzyt_id from kolejka_wydruku where dok_id = 95103 and rodzaj_wydruku = 'Z'")));
        }

        [Fact]
        public void WzWaitingForInvoicingAreListedPerTarget()
        {
            var sv = new SVDokument();
            Setup(95104);
            Sql("update pozycja set doksp_id = null where kontr_id = 95104");
            var t = sv.ZaladujWZDoFakturowania(95104, "'F','G'", 95, "");
            Assert.Equal("T95/WZ/95104", t.Rows.Cast<System.Data.DataRow>().Single()["numer"]);
            Assert.Empty(sv.ZaladujWZDoFakturowania(95104, "'N'", 95, "").Rows);
        }

        [Fact]
        public void CustomerPurchaseReportCountsLastDayOfRange()
        {
            var sv = new SVDokument();
            Setup(95105);
            Sql("update dokument_sp set data_wystawienia = '2026-03-31 17:00' where doksp_id = 95105");
            var r = sv.RaportZakupyZwroty(95105, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), true);
            Assert.False(string.IsNullOrEmpty(r));
            Assert.Contains("20", r.Split('|')[0] + r);
        }

        [Fact]
        public void PreparedCorrectionsOfContractorAreListed()
        {
            var sv = new SVDokument();
            Setup(95106);
            Sql("insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, status, id_powiazanego, netto) values (95107, 95106, 'T95/K/1', 'K', 'Z', 95106, -5)");
            var t = sv.ZaladujKorektyPrzygDlaKontr(95106);
            Assert.Equal("T95/F/95106", t.Rows.Cast<System.Data.DataRow>().Single()["numer_fa"]);
        }
    }
}
