/*
 * Integration tests drive SVDokument, and in two cases SVKoszyk and RezerwacjaBuilder, against a
 * PostgreSQL database through the Devart provider and xUnit. Each test that touches the database
 * writes its own rows with raw SQL, calls one service method, then reads tables back or checks the
 * returned strings, DataTables and objects. Rows use fixed ids in the 95xxx range, and each test
 * passes those ids to Clean before inserting. Most tests build on Setup, which creates a
 * contractor, an article, an invoice and its WZ sharing one line, and several use Numbering to
 * give branch 95 its own number formats. Shared dictionary rows are inserted with on conflict do
 * nothing, so repeated inserts by different tests do not fail.
 */
using System;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Models.Documents;
using Xunit;

namespace MotoDB.Tests.Documents
{
    /// <summary>SVDokument calls that run with SVSprzedaz, SVPozycje and the other services; rows use ids in the 95xxx range.</summary>
    public class DocumentJobsTests
    {
        /// <summary>
        /// Both helpers forward to DocumentsTests; the queries here bind extra arguments as :p0,
        /// :p1 and so on in the order given, and use the single value returned as an object, so
        /// counts arrive as long and numbers need Convert.
        /// </summary>
        static object Sql(string sql, params object[] p) => DocumentsTests.Sql(sql, p);
        /// <summary>
        /// Clean takes a table, a key column and an id, and the tests call it for the fixed ids
        /// they are about to insert.
        /// </summary>
        static void Clean(string t, string c, int id) => DocumentsTests.Clean(t, c, id);

        [Fact]
        public void EditLockIsTakenOnceAndReleased()
        {
            // One sales invoice and one warehouse document share id 95001, so the kind argument
            // alone decides which table is locked.
            var sv = new SVDokument();
            Clean("uzytkownik", "uzyt_id", 95001); Clean("dokument_sp", "doksp_id", 95001); Clean("dokument_mag", "dokmag_id", 95001);
            Sql("insert into uzytkownik(uzyt_id, nazwisko_imie) values (95001, 'Lock Holder')");
            Sql("insert into dokument_sp(doksp_id, numer, rodzaj, status) values (95001, 'T95/F/1', 'F', 'W')");
            Sql("insert into dokument_mag(dokmag_id, numer, rodzaj, status) values (95001, 'T95/W/1', 'W', 'Z')");

            // An empty string means the lock was granted to user 95001.
            Assert.Equal("", sv.ZablokujDokumentDoEdycji(95001, "F", 95001));
            // A second user asking for the same document gets back the holder's nazwisko_imie
            // instead of the lock.
            Assert.Equal("Lock Holder", sv.ZablokujDokumentDoEdycji(95001, "F", 95002));
            // An id with no document, 95999, answers ADMINISTRATOR.
            Assert.Equal("ADMINISTRATOR", sv.ZablokujDokumentDoEdycji(95999, "F", 95001));
            // "W" is a warehouse kind: the lock goes on dokument_mag, not on the sales document with the same id.
            Assert.Equal("", sv.ZablokujDokumentDoEdycji(95001, "W", 95001));
            // The lock is stored as the user id in edycja_id of the warehouse row.
            Assert.Equal(95001, Convert.ToInt32(Sql("select edycja_id from dokument_mag where dokmag_id = 95001")));
            // The list of locked documents carries the holder's name next to the document number,
            // so the warehouse lock of 95001 appears with Lock Holder.
            Assert.Contains(sv.ZaladujZablokowaneDokumenty().Rows.Cast<System.Data.DataRow>(), r => r["numer"].ToString() == "T95/W/1" && r["nazwisko_imie"].ToString() == "Lock Holder");

            // Releasing clears edycja_id to NULL, which the helper returns as DBNull, and user
            // 95002 then gets the lock at once.
            sv.ZwolnijDokumentDoEdycji(95001, "F", false, 95001);
            Assert.Equal(DBNull.Value, Sql("select edycja_id from dokument_sp where doksp_id = 95001"));
            Assert.Equal("", sv.ZablokujDokumentDoEdycji(95001, "F", 95002));
        }

        [Fact]
        public void WzPrioritiesAreSavedAndListedAfterNone()
        {
            var sv = new SVDokument();
            // Priorities are cleared by name, not by id, so ZapiszPriorytet assigns a fresh id on
            // each run; a positive id means it was saved.
            Sql("delete from s_priorytet_wz where nazwa = 'T95-prio'");
            int id = sv.ZapiszPriorytet(5, "T95-prio", "opis");
            Assert.True(id > 0);
            // The list starts with an entry of id 0 named Brak ahead of the stored priorities, and
            // the saved one keeps its Kolejnosc of 5.
            var list = sv.ZwrocPriorytetyWz();
            Assert.Equal(0, list[0].PriorytetId);
            Assert.Equal("Brak", list[0].Nazwa);
            Assert.Contains(list, x => x.PriorytetId == id && x.Kolejnosc == 5);
        }

        [Fact]
        public void SecondPaymentMethodIsReplacedAndRemovedWithZero()
        {
            var sv = new SVDokument();
            // The extra payment method is kept per document: saving method 4 after method 3
            // replaces it, and the reader gives a pipe-joined string starting with method number
            // and amount, so 4 with 20 reads 4|20.
            Clean("dokument_sp_dod_sp_platnosci", "doksp_id", 95010);
            sv.ZapiszDodatkowaFormePlatnosci(95010, 3, 12m);
            sv.ZapiszDodatkowaFormePlatnosci(95010, 4, 20m);
            Assert.StartsWith("4|20", sv.ZwrocDodatkowaSposobPlatnosci(95010));
            // An amount of zero removes the entry, and the reader then returns null rather than an
            // empty string.
            sv.ZapiszDodatkowaFormePlatnosci(95010, 4, 0m);
            Assert.Null(sv.ZwrocDodatkowaSposobPlatnosci(95010));
        }

        [Fact]
        public void ScannedQuantityOfWzLineIsOverwritten()
        {
            var sv = new SVDokument();
            // Recording the same WZ line twice keeps the last quantity, not the sum: 2 then 3
            // gives 3, not 5. The id 95021 has no scan and adds no row, so Single holds.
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
            // Basket rows are keyed by a text guid; every guid this file writes starts with T95-,
            // so one delete clears them.
            Sql("delete from dokument_mag_koszyk where guid like 'T95-%'");
            Clean("dokument_mag", "dokmag_id", 95030); Clean("dokument_mag", "dokmag_id", 95031);
            // The two reservations differ only in znacznik_mag, 0 on the first and 8 on the
            // second, the bit read below as a special reservation.
            Sql("insert into dokument_mag(dokmag_id, numer, rodzaj, status, znacznik_mag) values (95030, 'T95/X/1', 'X', 'Z', 0), (95031, 'T95/X/2', 'X', 'Z', 8)");
            Sql("insert into dokument_mag_koszyk(guid, dokmag_rez_id, kontr_id) values ('T95-a', 95030, 95003), ('T95-b', 95031, 95003)");

            // The short overload gives the basket's dokmag_rez_id, 95030, or null for an unknown
            // guid.
            Assert.Equal(95030, sv.ZwrocIdRezerwacjiNaPodstawieKoszykId("T95-a"));
            // The long overload returns true for a known basket, sets the ordered flag from
            // znacznik_mag and the contractor from the basket row; with bit 8 set the flag stays
            // false.
            Assert.True(sv.ZwrocIdRezerwacjiNaPodstawieKoszykId("T95-b", out var rez, out var wz, out bool zamowione, out int kontr));
            Assert.False(zamowione); // bit 8: special reservation, not ordered
            Assert.Equal(95003, kontr);
            Assert.Null(sv.ZwrocIdRezerwacjiNaPodstawieKoszykId("T95-none"));
        }

        [Fact]
        public void BasketWithoutReservationGivesCodeNoReservation()
        {
            var sv = new SVDokument();
            Sql("delete from dokument_mag_koszyk where guid = 'T95-c'");
            // A basket whose dokmag_rez_id is null has no reservation: the lookup gives null and
            // the change to realisation returns code 3.
            Sql("insert into dokument_mag_koszyk(guid, dokmag_rez_id, kontr_id) values ('T95-c', null, 95003)");
            Assert.Null(sv.ZwrocIdRezerwacjiNaPodstawieKoszykId("T95-c"));
            Assert.Equal(3, sv.ZmienRezerwacjeSpecjalnaNaDoRealizacji("127.0.0.1", "T95-c", out int kontr));
        }

        [Fact]
        public void WzLabelCarriesContractorAddressAndRoute()
        {
            var sv = new SVDokument();
            // The WZ below gets a generated id, so rows from earlier runs are cleared by its
            // number instead.
            Clean("kontrahent", "kontr_id", 95004); Sql("delete from dokument_mag where numer = 'T95/W/3'");
            Sql("insert into kontrahent(kontr_id, skrot, nazwa, ulica_nr, kod, miejscowosc) values (95004, 'T95L', 'Label Sp.', 'Długa 1', '00-001', 'Warszawa')");
            Sql("insert into dokument_mag(numer, rodzaj, status, kontr_id, trasa_odbior) values ('T95/W/3', 'W', 'Z', 95004, 'TR1 10:00')");
            // The label combines the contractor's full name and postcode with the WZ's
            // trasa_odbior text, exposed as Trasa.
            var d = sv.ZwrocDaneDlaEtykietyWz("T95/W/3");
            Assert.Equal("Label Sp.", d.NazwaKontrahenta);
            Assert.Equal("00-001", d.Kod);
            Assert.Equal("TR1 10:00", d.Trasa);
        }

        // A contractor, an article in warehouse 95 and an invoice (F, 95xx1) with its WZ (95xx1) carrying one line of 2 x 10.00.
        internal static int Setup(int k, decimal purchase = 6m, string docelowo = "F")
        {
            // History table names are registered only when missing, so an existing mapping for
            // DOKUMENT_MAG or DOKUMENT_SP is kept; the header edit test reads this mapping to find
            // its history rows.
            Sql(@"insert into h_tabele(nr_tabeli, nazwa, h_nazwa) select 95901, 'DOKUMENT_MAG', 'h_zmiany' where not exists (select 1 from h_tabele where nazwa = 'DOKUMENT_MAG');
                  insert into h_tabele(nr_tabeli, nazwa, h_nazwa) select 95902, 'DOKUMENT_SP', 'h_zmiany' where not exists (select 1 from h_tabele where nazwa = 'DOKUMENT_SP')");
            // Rows pointing at the contractor or article are cleared before the contractor and
            // article themselves: documents and lines by kontr_id, stock by art_id.
            foreach (var t in new[] { "dokument_sp", "dokument_mag", "pozycja", "magazyn" }) Clean(t, t == "magazyn" ? "art_id" : "kontr_id", k);
            Clean("kontrahent", "kontr_id", k); Clean("artykul", "art_id", k); Clean("uzytkownik", "uzyt_id", k);
            // Documents are also cleared by their own id, since a row with id k can belong to
            // another contractor after a test such as the contractor change, which moves invoice
            // 95130 to contractor 95131.
            Clean("dokument_sp", "doksp_id", k); Clean("dokument_mag", "dokmag_id", k);
            Sql("insert into uzytkownik(uzyt_id, nazwisko_imie) values (:p0, 'User ' || :p0)", k);
            // VAT rate, warehouse, currency and payment method rows are shared by all calls; rate
            // 95 is 23 percent.
            Sql("insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (95, 23, 'T95') on conflict do nothing");
            Sql("insert into s_magazyn(nr_magazynu, filia_id, nazwa) values (95, 95, 'Mag T95') on conflict do nothing");
            Sql("insert into s_waluta(nr_waluty, symbol) values (95, 'T95') on conflict do nothing");
            Sql("insert into s_sposob_platnosci(nr_sposobu_platnosci, nazwa, rozliczenia, gotowka) values (95, 'T95 przelew', 'T', 'N') on conflict do nothing");
            // Codes are built from k in SQL: with k = 95101 the short name is T95K95101 and the
            // invoice number T95/F/95101, the forms later assertions use.
            Sql("insert into kontrahent(kontr_id, skrot, nazwa, fiks, nr_waluty, termin_platnosci) values (:p0, 'T95K' || :p0, 'Kontrahent ' || :p0, 'F' || :p0, 1, 14)", k);
            Sql("insert into artykul(art_id, prefiks, indeks, nazwa, rodzaj, nr_stawki_vat) values (:p0, 'T95', 'A' || :p0, 'Art ' || :p0, 'T', 95)", k);
            Sql("insert into magazyn(art_id, nr_magazynu, stan_calkowity) values (:p0, 95, 10)", k);
            // Invoice and WZ carry the same totals, net 20 and VAT 4.6, which is 23 percent of 20,
            // so gross is 24.60 wherever a test reads it.
            Sql("insert into dokument_sp(doksp_id, kontr_id, kontr_skrot, numer, rodzaj, status, data_wystawienia, nr_waluty, netto, vat, kurs, filia_id, uwagi, uzyt_id, pomijany_rotacja, nr_sposobu_platnosci) values (:p0, :p0, 'T95K' || :p0, 'T95/F/' || :p0, 'F', 'W', '2026-03-05', 95, 20, 4.6, 1, 95, 'T95 list', :p0, 'N', 95)", k);
            // The WZ and its line get the same target code, F unless the caller passes another.
            Sql("insert into dokument_mag(dokmag_id, kontr_id, kontr_skrot, numer, rodzaj, status, data_wystawienia, nr_waluty, netto, vat, kurs, filia_id, nr_magazynu, docelowo, uzyt_id) values (:p0, :p0, 'T95K' || :p0, 'T95/WZ/' || :p0, 'W', 'Z', '2026-03-04', 95, 20, 4.6, 1, 95, 95, :p1, :p0)", k, docelowo);
            // One line ties both documents: 2 at 10.00, source W, with srednia_cena_zakupu as the
            // purchase price; its poz_id is returned so callers can attach sources or corrections
            // to it.
            return Convert.ToInt32(Sql(@"insert into pozycja(doksp_id, dokmag_id, art_id, kontr_id, nr_magazynu_poz, ilosc, cena, nr_stawki_vat, status, zrodlo, docelowo, srednia_cena_zakupu)
                values (:p0, :p0, :p0, :p0, 95, 2, 10, 95, 'O', 'W', :p1, :p2) returning poz_id", k, docelowo, purchase));
        }

        [Fact]
        public void DocumentListGivesRowsContractorDataAndTotals()
        {
            var sv = new SVDokument();
            Setup(95101);
            // This second invoice for the contractor falls outside the date range passed below, so
            // only the Setup invoice is listed.
            Sql("insert into dokument_sp(kontr_id, numer, rodzaj, status, data_wystawienia, nr_waluty, netto, vat, kurs, filia_id) values (95101, 'T95/F/x', 'F', 'W', '2026-04-05', 95, 5, 1, 1, 95)");
            // The result is an array of pipe-joined strings: document rows first, then a ZLICZ row
            // with the count and sums.
            var rows = sv.ZaladujDokumentySpMag(95101, "'F'", "", 0, true, 10, "", "", 0, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), 0, "", 0, false);
            Assert.Equal(2, rows.Length);
            Assert.StartsWith("T95/F/95101|", rows[0]);
            // Replacing commas makes the check independent of the culture's decimal separator: 1
            // document, net 20.00, 20.00 again and VAT 4.6.
            Assert.StartsWith("ZLICZ|1|20.00|20.00|4.6", rows[1].Replace(',', '.'));
            // An invoice without a KSeF number shows the last rejection message from the KSeF queue instead.
            Sql("delete from kolejka_ksef where doksp_id = 95101; insert into kolejka_ksef(doksp_id, status, komunikat) values (95101, 'B', 'T95 odrzucona')");
            Assert.Contains("|T95 odrzucona|", sv.ZaladujDokumentySpMag(95101, "'F'", "", 0, true, 10, "", "", 0, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), 0, "", 0, false)[0]);
            // Without a contractor each row carries the contractor's data after {<->}.
            var all = sv.ZaladujDokumentySpMag(0, "'F'", "", 0, true, 10, "", "", 95, DateTime.MinValue, DateTime.MinValue, 0, "T95 list", 0, false);
            Assert.Contains(all, r => r.StartsWith("T95/F/95101|") && r.Contains("{<->}T95K95101|95101|"));
            // Search by number prefix starts the page at the document found.
            Assert.StartsWith("T95/F/95101|", sv.ZaladujDokumentSpMagKlawisz("T95/F/951", 95101, "'F'", "", 10, "", "", 95, DateTime.MinValue, DateTime.MinValue, "", 0, false)[0]);
            // A quoted warehouse kind reads dokument_mag.
            var wz = sv.ZaladujDokumentySpMag(95101, "'W'|1", "", 0, true, 10, "", "", 0, DateTime.MinValue, DateTime.MinValue, 0, "", 0, false);
            Assert.StartsWith("T95/WZ/95101|", wz[0]);
        }

        [Fact]
        public void DocumentHeaderAndLinesWithMarginsAreLoaded()
        {
            var sv = new SVDokument();
            Setup(95102);
            // Loading by id fills tabDokSp with the invoice and tabDokMag with the WZ that shares
            // its line.
            var ds = sv.ZaladujNaglowekDokumentuSpMag_Id(95102, "F", out string korygowana);
            Assert.Equal("T95/F/95102", ds.Tables["tabDokSp"].Rows[0]["numer"]);
            Assert.Equal("T95/WZ/95102", ds.Tables["tabDokMag"].Rows[0]["numer"]);
            // Margins compare srednia_cena_zakupu 6 with price 10: margin (10 - 6) / 10 = 40
            // percent, markup (10 - 6) / 6 = 66.67 percent, worth (10 - 6) x 2 = 8.
            var line = sv.ZaladujPozycjeDokumentu(95102, "F", "").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(6m, Convert.ToDecimal(line["cena_zakupu"]));
            Assert.Equal(40m, Convert.ToDecimal(line["margin_with_discount"]));
            Assert.Equal(66.67m, Convert.ToDecimal(line["markup_with_discount"]));
            Assert.Equal(8m, Convert.ToDecimal(line["margin_worth_with_discount"]));
            Assert.Equal("Mag T95", line["nazwa_mag"]);
            // The WZ gives the same line through dokmag_id.
            Assert.Single(sv.ZaladujPozycjeDokumentu(95102, "W", "").Rows);
            // An issued invoice prices the line at its own rate and discount; a draft one at the WZ rate without discount.
            Sql("update dokument_sp set kurs = 2, skonto = 10 where doksp_id = 95102");
            // With kurs 2 and skonto 10 the invoice in status W shows 10 x 2 x 0.9 = 18.
            Assert.Equal(18m, Convert.ToDecimal(sv.ZaladujPozycjeDokumentu(95102, "F", "").Rows[0]["cena_sprzedazy"]));
            Sql("update dokument_sp set status = 'Z' where doksp_id = 95102");
            // In status Z the price falls back to the WZ's kurs 1 with no discount, so 10.
            Assert.Equal(10m, Convert.ToDecimal(sv.ZaladujPozycjeDokumentu(95102, "F", "").Rows[0]["cena_sprzedazy"]));
        }

        [Fact]
        public void PrintStateMovesFromNewToOriginalToCopyAndQueues()
        {
            var sv = new SVDokument();
            Setup(95103);
            // Queue rows are cleared by dok_id, so the count below depends on this test alone.
            Clean("kolejka_wydruku", "dok_id", 95103);
            // Each call returns the new state: O after the first print, K after the second, and A
            // once the third argument is false.
            Assert.Equal("O", sv.ZmienStanWydrukuDok(95103, false, true, 95103, "PC95", "Z", "", 95));
            Assert.Equal("K", sv.ZmienStanWydrukuDok(95103, false, true, 95103, "PC95", "Z", "", 95));
            Assert.Equal("A", sv.ZmienStanWydrukuDok(95103, false, false, 95103, "PC95", "Z", "", 95));
            // The last state is stored in stan_wydrukowania, and each of the three calls queued
            // one row for PC95.
            Assert.Equal("A", Sql("select stan_wydrukowania from dokument_sp where doksp_id = 95103"));
            Assert.Equal(3L, Sql("select count(*) from kolejka_wydruku where dok_id = 95103 and pc_id = 'PC95'"));
            // Printing the original queues a row of kind Z that records the user id passed in,
            // 95103.
            sv.WydrukujOryginal(95103, "PC95", 95, 0, "F", "", 95103, "");
            Assert.Equal(95103, Convert.ToInt32(Sql("select uzyt_id from kolejka_wydruku where dok_id = 95103 and rodzaj_wydruku = 'Z'")));
        }

        [Fact]
        public void WzWaitingForInvoicingAreListedPerTarget()
        {
            var sv = new SVDokument();
            Setup(95104);
            // Detaching the line from the invoice leaves the WZ unbilled.
            Sql("update pozycja set doksp_id = null where kontr_id = 95104");
            // Targets come as a quoted SQL list; the Setup line targets F, so F,G finds the WZ and
            // N finds nothing.
            var t = sv.ZaladujWZDoFakturowania(95104, "'F','G'", 95, "");
            Assert.Equal("T95/WZ/95104", t.Rows.Cast<System.Data.DataRow>().Single()["numer"]);
            Assert.Empty(sv.ZaladujWZDoFakturowania(95104, "'N'", 95, "").Rows);
        }

        [Fact]
        public void CustomerPurchaseReportCountsLastDayOfRange()
        {
            var sv = new SVDokument();
            Setup(95105);
            // The invoice is moved to late afternoon of the range's last day, so the report must
            // count the whole of that day.
            Sql("update dokument_sp set data_wystawienia = '2026-03-31 17:00' where doksp_id = 95105");
            Sql("update pozycja set zrodlo = 'F' where kontr_id = 95105");
            // The report is a pipe-joined string; here field 0 is net 20, field 2 the document
            // count 1 and field 6 the quantity 2.
            var r = sv.RaportZakupyZwroty(95105, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), true).Split('|');
            Assert.Equal(20m, decimal.Parse(r[0], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("1", r[2]);
            Assert.Equal(2m, decimal.Parse(r[6]));
            // Ending the range one day earlier drops the invoice, so the count field reads 0.
            Assert.Equal("0", sv.RaportZakupyZwroty(95105, new DateTime(2026, 3, 1), new DateTime(2026, 3, 30), true).Split('|')[2]);
        }

        [Fact]
        public void PreparedCorrectionsOfContractorAreListed()
        {
            var sv = new SVDokument();
            Setup(95106);
            // A correction of kind K in status Z points at the invoice through id_powiazanego; the
            // list shows the corrected invoice's number as numer_fa.
            Sql("insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, status, id_powiazanego, netto) values (95107, 95106, 'T95/K/1', 'K', 'Z', 95106, -5)");
            var t = sv.ZaladujKorektyPrzygDlaKontr(95106);
            Assert.Equal("T95/F/95106", t.Rows.Cast<System.Data.DataRow>().Single()["numer_fa"]);
        }

        [Fact]
        public void ArticleMovementListsSalesAndWarehouseLinesAndStockTotals()
        {
            var sv = new SVDokument();
            // A purchase price of 0 on the line makes the movement list take the price of the
            // receipt line it is sourced from.
            int poz = Setup(95110, 0m);
            // Receipt P holds 5 pieces at 6.40, 3 still on stock; pozycja_zrodlo below links 2 of
            // them to the Setup line.
            Sql("insert into dokument_mag(dokmag_id, kontr_id, numer, rodzaj, status, data_wystawienia, kurs, filia_id, nr_magazynu, uzyt_id) values (95111, 95110, 'T95/PZ/95111', 'P', 'W', '2026-03-01', 1, 95, 95, 95110)");
            int pz = Convert.ToInt32(Sql("insert into pozycja(dokmag_id, art_id, kontr_id, nr_magazynu_poz, ilosc, ilosc_na_stanie, cena, nr_stawki_vat, status, zrodlo) values (95111, 95110, 95110, 95, 5, 3, 6.40, 95, 'O', 'P') returning poz_id"));
            Sql("delete from pozycja_zrodlo where poz_id = :p0; insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (:p0, :p1, 2)", poz, pz);
            // The kinds come as quoted SQL lists for warehouse, sales and correction documents;
            // the result has one row each for the invoice, the receipt and the WZ.
            var t = sv.ZwrocDokumentyArt(95110, "'W','P'", "'F'", "'K'", 95, 95, DateTime.MinValue, DateTime.MaxValue, "", 0, false, false);
            Assert.Equal("F,P,W", string.Join(",", t.Rows.Cast<System.Data.DataRow>().Select(r => r["rodzaj"].ToString()).OrderBy(x => x)));
            var f = t.Rows.Cast<System.Data.DataRow>().Single(r => r["rodzaj"].ToString() == "F");
            // The invoice row names its linked WZ and takes cena_zakupu 6.40 from the source
            // receipt, so margin worth is (10 - 6.40) x 2 = 7.20.
            Assert.Equal("T95/WZ/95110", f["nr_dok_powiazanego"]);
            Assert.Equal(6.40m, Convert.ToDecimal(f["cena_zakupu"]));
            Assert.Equal(7.20m, Convert.ToDecimal(f["marzaWartosc"]));
            // Y (any warehouse) with X (stocktakes): the stocktake branches still need :nrm bound.
            Assert.Contains(sv.ZwrocDokumentyArt(95110, "'Y','X'", "'F'", "'K'", 95, 95, DateTime.MinValue, DateTime.MaxValue, "", 0, false, false).Rows.Cast<System.Data.DataRow>(), r => r["rodzaj"].ToString() == "F");

            // The typed turnover reader gives the same three kinds, again with the entry purchase
            // price taken from the receipt.
            var infos = sv.GeDocumentTurnoverInfos(new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), 95, 95, 95110);
            Assert.Equal(new[] { 'F', 'P', 'W' }, infos.Select(i => (char)i.DocumentType).OrderBy(c => c).ToArray());
            Assert.Equal(6.40m, infos.Single(i => (char)i.DocumentType == 'F').EntryPurchasePrice);

            // inflows | outflows (negated) | WZ in progress | ... | stock from magazyn
            var totals = sv.ObliczPrzychodyRozchody(95110, 95, true, true, true, true, true).Split('|').Select(decimal.Parse).ToArray();
            Assert.Equal(5m, totals[0]);
            Assert.Equal(-2m, totals[1]);
            Assert.Equal(3m, totals[4]);
            Assert.Equal(10m, totals[7]);
        }

        [Fact]
        public void SalesHeaderEditChangesDiscountRemarksAndDueDate()
        {
            var sv = new SVDokument();
            Setup(95112);
            // A return of 1 means the header was saved with remarks, print flag T, supplier
            // invoice number and the new due date.
            Assert.Equal(1, sv.EdytujDokumentSp(95112, 0m, -1, new DateTime(2026, 4, 30), "T95 edited", 'T', 95112, 0, -1, "FD/1", DateTime.MinValue, 0, 'N', "", "", false, true));
            // Concatenating in SQL checks four columns with one query; to_char fixes the date
            // format.
            Assert.Equal("T95 edited|T|FD/1|2026-04-30", Sql("select uwagi || '|' || drukowanie_uwag || '|' || nr_fakt_dostawcy || '|' || to_char(termin_platnosci, 'YYYY-MM-DD') from dokument_sp where doksp_id = 95112"));
            // The highest history id before the next change limits the search below to rows
            // written by it.
            long last = Convert.ToInt64(Sql("select coalesce(max(hist_id), 0) from historia"));
            Assert.True(sv.AktualizujTerminPlatnosci(95112, true, new DateTime(2026, 5, 15), 95112));
            Assert.Equal(new DateTime(2026, 5, 15), Convert.ToDateTime(Sql("select termin_platnosci from dokument_sp where doksp_id = 95112")));
            // History (written on its own thread) keeps the new date as "nowa" and the previous one as "stara".
            var h = (string)Sql("select h_nazwa from h_tabele where nazwa = 'DOKUMENT_SP' order by nr_tabeli limit 1");
            object stara = null;
            // The query is retried up to 50 times, 100 ms apart, about five seconds in all,
            // because the history row appears after the update returns.
            for (int i = 0; i < 50 && stara == null; i++, System.Threading.Thread.Sleep(100))
                stara = Sql($"select z.stara from historia hi join {h} z on z.hist_id = hi.hist_id where hi.hist_id > :p0 and hi.klucz = 95112 and z.nazwa_pola = 'termin_platnosci' and z.nowa = :p1", last, new DateTime(2026, 5, 15).ToString());
            Assert.Equal(new DateTime(2026, 4, 30).ToString(), stara);
            // An id with no document returns -1.
            Assert.Equal(-1, sv.EdytujDokumentSp(95999, 0m, -1, DateTime.MinValue, "", 'N', 1, 0, -1, "", DateTime.MinValue, 0, 'N', "", "", false, true));
        }

        [Fact]
        public void ReceiptLinesAreOfferedForReturnToSupplier()
        {
            var sv = new SVDokument();
            Setup(95113);
            // The receipt holds 5 pieces, 4 on stock with 1 blocked, so 4 - 1 = 3 can go back to
            // the supplier.
            Sql("insert into dokument_mag(dokmag_id, kontr_id, numer, rodzaj, status, kurs, nr_magazynu, nr_fakt_dostawcy, id_tabeli_kursu) values (95116, 95113, 'T95/PZ/95116', 'P', 'W', 1, 95, 'FD/95116', 7)");
            Sql("insert into pozycja(dokmag_id, art_id, kontr_id, nr_magazynu_poz, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, cena, status) values (95116, 95113, 95113, 95, 5, 4, 1, 6, 'O')");
            var r = sv.ZwrocDokumentyPZDoZwrotu(95113, 95113, 95, false, false).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(3m, Convert.ToDecimal(r["ilosc_na_stanie"]));
            Assert.Equal("FD/95116", r["nr_fakt_dostawcy"]);
            // A supplier id with no receipts, 95999, gives an empty table.
            Assert.Empty(sv.ZwrocDokumentyPZDoZwrotu(95113, 95999, 95, false, false).Rows);
        }

        [Fact]
        public void MmLinesAreOfferedForReturnWithoutContractorFilter()
        {
            var sv = new SVDokument();
            Setup(95174);
            Sql("insert into dokument_mag(dokmag_id, kontr_id, numer, rodzaj, status, kurs, nr_magazynu) values (95175, 95174, 'T95/MM/95175', 'A', 'W', 1, 95)");
            Sql("insert into pozycja(dokmag_id, art_id, kontr_id, nr_magazynu_poz, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, cena, status) values (95175, 95174, 95174, 95, 5, 4, 1, 6, 'O')");
            // With -1 in place of the supplier and the last flag true, the transfer of kind A is
            // offered.
            var r = sv.ZwrocDokumentyPZDoZwrotu(95174, -1, 95, false, true).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("T95/MM/95175", r["numer"]);
        }

        [Fact]
        public void EnovaGetsReceiptWithContractorAndLines()
        {
            var sv = new SVDokument();
            Setup(95114);
            Sql("insert into dokument_mag(dokmag_id, kontr_id, numer, rodzaj, status, kurs, nr_magazynu, filia_id, nr_fakt_dostawcy) values (95115, 95114, 'T95/PZ/95115', 'P', 'W', 1, 95, 95, 'FD/95115')");
            Sql("insert into pozycja(dokmag_id, art_id, kontr_id, nr_magazynu_poz, ilosc, cena, nr_stawki_vat, status) values (95115, 95114, 95114, 95, 5, 6, 95, 'O')");
            // The receipt is read by number with its id, supplier invoice number, one line and a
            // contractor; the WZ reader works the same way from Setup's WZ number.
            var pz = sv.GetEnovaPZ("T95/PZ/95115");
            Assert.Equal(95115, pz.DokId);
            Assert.Equal("FD/95115", pz.NumerDostawcy);
            Assert.Single(pz.Pozycje);
            Assert.NotNull(pz.Kontrahent);
            var wz = sv.GetEnovaWarehouseDocumentMag("T95/WZ/95114");
            Assert.Equal(95114, wz.DokId);
            Assert.Single(wz.Pozycje);
        }

        // Branch 95 numbers its documents from register 95950: "T95/<kind>/<n>".
        internal static void Numbering(params char[] kinds)
        {
            // Branch 95 is inserted, or repointed, to register 95950, so the documents it numbers
            // use the formats added below.
            Sql("insert into s_filia(filia_id, num_id, nazwa) values (95, 95950, 'Filia T95') on conflict (filia_id) do update set num_id = 95950");
            // A format is added only for kinds that lack one, so a counter left by an earlier run
            // is kept; numbers then come out as T95/ plus the kind, a slash and the counter.
            foreach (var k in kinds)
                if (Convert.ToInt64(Sql("select count(*) from dokumenty_numeracja where rodzaj = :p0 and num_id = 95950", k.ToString())) == 0)
                    Sql("insert into dokumenty_numeracja(rodzaj, format, zerowanie, numer, num_id, data) values (:p0, :p1, 'N', 0, 95950, current_date)", k.ToString(), "T95/" + k + "/{NR}");
        }

        [Fact]
        public void WzIsIssuedFromReservationWhichIsThenRemoved()
        {
            var sv = new SVDokument();
            Setup(95120);
            Numbering('W');
            // Setup's WZ is turned into an unbilled reservation of kind X with its own number.
            Sql("update dokument_mag set rodzaj = 'X', numer = 'T95/RZ/95120', data_modyfikacji = '2026-03-04 10:00', utworzyl_id = 95120, docelowo = 'F' where dokmag_id = 95120");
            Sql("update pozycja set doksp_id = null where kontr_id = 95120");
            // The result starts with the new WZ number before the first pipe, and the out value is
            // its id.
            string numer = sv.WydrukujUtworzWZ(95120, 95120, "PC95", 95, false, "", 0, out int wz);
            Assert.StartsWith("T95/W/", numer);
            Assert.True(wz > 0);
            // The new row has kind W, the line now points to it, and reservation 95120 is deleted.
            Assert.Equal("W|" + numer.Split('|')[0], Sql("select rodzaj || '|' || numer from dokument_mag where dokmag_id = :p0", wz));
            Assert.Equal(wz, Convert.ToInt32(Sql("select dokmag_id from pozycja where kontr_id = 95120")));
            Assert.Equal(0L, Sql("select count(*) from dokument_mag where dokmag_id = 95120"));
            // A reservation without lines gives "BRAK" and leaves nothing behind.
            Sql("insert into dokument_mag(dokmag_id, kontr_id, numer, rodzaj, status, kurs, nr_waluty, nr_magazynu, docelowo, uzyt_id, utworzyl_id, data_modyfikacji, filia_id) values (95121, 95120, 'T95/RZ/95121', 'X', 'Z', 1, 95, 95, 'F', 95120, 95120, now(), 95)");
            Assert.Equal("BRAK", sv.WydrukujUtworzWZ(95121, 95120, "PC95", 95, false, "", 0, out _));
            Assert.Equal("W,X", Sql("select string_agg(rodzaj, ',' order by rodzaj) from dokument_mag where kontr_id = 95120"));
        }

        [Fact]
        public void WzEditSetsRemarksTargetAndPriority()
        {
            var sv = new SVDokument();
            // Target G gives the WZ line a code other than N for the edit to change.
            Setup(95122, docelowo: "G");
            Sql("update pozycja set doksp_id = null where kontr_id = 95122");
            Sql("update artykul set tylko_faktura = 'N' where art_id = 95122");
            // The call returns true after writing remarks with print flag T to the WZ and target N
            // to its line.
            Assert.True(sv.EdytujDokumentWZ(95122, "T95 uwagi", 'T', 95122, "N", 'B', "", true, "", 0));
            Assert.Equal("T95 uwagi|T", Sql("select uwagi || '|' || drukowanie_uwag from dokument_mag where dokmag_id = 95122"));
            Assert.Equal("N", Sql("select docelowo from pozycja where kontr_id = 95122"));
        }

        [Fact]
        public void BasketReservationIsCreatedLockedAndNumbered()
        {
            // Kind X needs a numbering row so the new reservation gets a T95/X/ number.
            Numbering('X');
            Sql("delete from dokument_mag where kontr_id = 95123");
            Clean("kontrahent", "kontr_id", 95123);
            Sql("insert into kontrahent(kontr_id, skrot, nazwa) values (95123, 'T95B', 'Basket T95')");
            // The new reservation has kind X, copies the contractor's short name and is locked
            // through edycja_id by the creating user, 95123.
            int id = new SVKoszyk().UtworzNowaRezerwacjeWKoszyku(95, 95123, 'N', 95123, 1m, 95, 95, 0, 'F', false, "", 0, 0);
            Assert.True(id > 0);
            Assert.Equal("X|T95B|95123", Sql("select rodzaj || '|' || kontr_skrot || '|' || edycja_id from dokument_mag where dokmag_id = :p0", id));
            Assert.StartsWith("T95/X/", (string)Sql("select numer from dokument_mag where dokmag_id = :p0", id));
            // Personal pickup marks the reservation (bit 512) and its route; a chosen delivery slot is stored once.
            int odbior = new SVKoszyk().UtworzNowaRezerwacjeWKoszyku(95, 95123, 'N', 95123, 1m, 95, 95, 0, 'F', true, "", 0, 0);
            Assert.Equal("512|Odbiór osobisty", Sql("select (znacznik_mag & 512) || '|' || trasa_odbior from dokument_mag where dokmag_id = :p0", odbior));
            // Slot arguments 7 and 3 store exactly one delivery row for the reservation.
            int slot = new SVKoszyk().UtworzNowaRezerwacjeWKoszyku(95, 95123, 'N', 95123, 1m, 95, 95, 0, 'F', false, "", 7, 3);
            Assert.Equal(1L, Sql("select count(*) from dokument_mag_dostawy where dokmag_id = :p0", slot));
        }

        [Fact]
        public void ContractorOfInvoiceIsChangedWithSettlement()
        {
            var sv = new SVDokument();
            // Two full sets let invoice 95130 move to contractor 95131, whose short name is copied
            // to the invoice.
            Setup(95130); Setup(95131);
            Assert.True(sv.ZmienKontrahentaDokumentu(95130, "F", false, 95131, 95130, 0, false));
            Assert.Equal("95131|T95K95131", Sql("select kontr_id || '|' || kontr_skrot from dokument_sp where doksp_id = 95130"));
            // A missing document returns false.
            Assert.False(sv.ZmienKontrahentaDokumentu(95999, "F", false, 95131, 95130, 0, false));
        }

        [Fact]
        public void InvoiceIsIssuedForTillReceipt()
        {
            var sv = new SVDokument();
            Setup(95132);
            Numbering('F');
            // Setup's invoice becomes a till receipt of kind G with znacznik 0 and an empty VAT
            // table.
            Sql("update dokument_sp set rodzaj = 'G', numer = 'T95/PA/95132', znacznik = 0 where doksp_id = 95132");
            Clean("dokument_tabela_vat", "doksp_id", 95132);
            // The result is id|number of the new invoice, which points at the receipt through
            // id_powiazanego with bit 2 of znacznik set; the receipt then points back.
            var r = sv.UtworzFaktureDlaParagonu(95132, 95132, "PC95", false);
            Assert.Matches(@"^\d+\|T95/F/\d+$", r);
            int fa = int.Parse(r.Split('|')[0]);
            Assert.Equal("F|95132|2", Sql("select rodzaj || '|' || id_powiazanego || '|' || (znacznik & 2) from dokument_sp where doksp_id = :p0", fa));
            Assert.Equal(fa, Convert.ToInt32(Sql("select id_powiazanego from dokument_sp where doksp_id = 95132")));
            // The receipt got its VAT table first, and the invoice waits in the KSeF queue.
            Assert.Equal(24.60m, Convert.ToDecimal(Sql("select sum(brutto_pln) from dokument_tabela_vat where doksp_id = 95132")));
            Assert.Equal("N", Sql("select status from kolejka_ksef where doksp_id = :p0", fa));
        }

        [Fact]
        public void ProformaDraftGetsNumberAndStatusWhenSaved()
        {
            var sv = new SVDokument();
            Setup(95133);
            Numbering('6');
            // The draft number still holds placeholders; saving replaces it from the kind 6
            // numbering and sets status W.
            Sql("update dokument_sp set rodzaj = '6', status = 'Z', numer = 'PF/{NR}/{RRRR} PRZYGOTOWANIE' where doksp_id = 95133");
            Assert.True(sv.ZapiszProforme(95133, "T95 pro", "T", 0m, 95133, 95, 95133, 0));
            var row = ((string)Sql("select status || '|' || numer || '|' || uwagi from dokument_sp where doksp_id = 95133")).Split('|');
            Assert.Equal("W", row[0]);
            Assert.StartsWith("T95/6/", row[1]);
            Assert.Equal("T95 pro", row[2]);
            // A draft without lines is deleted instead.
            Sql("insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, status, skonto) values (95134, 95133, 'PF przyg', '6', 'Z', 0)");
            Assert.True(sv.ZapiszProforme(95134, "", "N", 0m, 95133, 95, 95133, 0));
            Assert.Equal(0L, Sql("select count(*) from dokument_sp where doksp_id = 95134"));
        }

        [Fact]
        public void CollectiveCorrectionGathersFullCorrectionsOfInvoices()
        {
            var sv = new SVDokument();
            Setup(95135);
            // The collective correction is numbered from kind @ and the single corrections it
            // gathers from kind K.
            Numbering('@', 'K');
            Clean("korekta_zbiorcza", "kontr_id", 95135);
            Sql("update kontrahent set rodzaj_terminu_platnosci = 'D', miesiac_platnosci = 0, dzien_platnosci = 0, termin_platnosci = 7 where kontr_id = 95135");
            Sql("update pozycja set zrodlo = 'F' where kontr_id = 95135");
            // Invoice 95135 is corrected in full: one K row tied to it by id_powiazanego and
            // zbiorcza_id, and the PLN total is the negated gross, -24.60.
            bool ok = sv.GenerujZbiorczaRynek(95135, 0, 95135, 95, 95, new[] { 95135 }, 95, 0m, true, out var lok, out decimal pln, out int fkz, out string numer);
            Assert.True(ok);
            Assert.StartsWith("T95/@/", numer);
            Assert.Equal(numer, Sql("select numer from korekta_zbiorcza where zbiorcza_id = :p0", fkz));
            Assert.Equal(1L, Sql("select count(*) from dokument_sp where zbiorcza_id = :p0 and id_powiazanego = 95135", fkz));
            Assert.Equal(-24.60m, pln);
            // The collective correction is listed with the '@' kind.
            Assert.StartsWith(numer + "|", sv.ZaladujDokumentySpMag(95135, "'@'", "", 0, true, 10, "", "", 0, DateTime.MinValue, DateTime.MinValue, 0, "", 0, false)[0]);
        }

        [Fact]
        public void MultiPartsInvoiceOfBasketGivesHeaderAndLines()
        {
            var sv = new SVDokument();
            Setup(95136);
            // The article gets a unit and nr_cyvedor, which lead the line string below.
            Sql("insert into s_jednostka_miary(nr_jednostki_miary, oznaczenie) values (95, 'szt') on conflict do nothing");
            Sql("update artykul set nr_jednostki_miary = 95, nr_stawki_vat = 95, nr_cyvedor = 'CY95136' where art_id = 95136");
            Sql("delete from dokument_mag_koszyk where guid = 'T95-mp'");
            Sql("insert into dokument_mag_koszyk(guid, dokmag_wz_id, kontr_id) values ('T95-mp', 95136, 95136)");
            // The basket points at Setup's WZ through dokmag_wz_id; the head starts with invoice
            // id, invoice number and currency symbol, and the single line with nr_cyvedor, article
            // name, an empty field and price 10.
            Assert.True(sv.ZwrocDaneFakturyMultiParts("T95-mp", out string head, out string[] lines));
            Assert.StartsWith("95136|T95/F/95136|T95|", head);
            Assert.StartsWith("CY95136|Art 95136||10", lines.Single());
            // An unknown guid returns false.
            Assert.False(sv.ZwrocDaneFakturyMultiParts("T95-none", out _, out _));
        }

        [Fact]
        public void WzListsOfContractorsCarryUnbilledGross()
        {
            var sv = new SVDokument();
            Setup(95140);
            Sql("update pozycja set doksp_id = null where kontr_id = 95140");
            // Only the known contractor has an unbilled WZ, so 95999 adds no row; pozostalo is the
            // gross of the unbilled line, 24.60.
            var r = sv.ZwrocDokumentyWZ(new[] { 95140, 95999 }, 0).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("T95/WZ/95140", r["numer"]);
            Assert.Equal(24.60m, Convert.ToDecimal(r["pozostalo"]));
        }

        [Fact]
        public void StockShortagesOnWzAreRebookedAsReservation()
        {
            var sv = new SVDokument();
            int poz = Setup(95141);
            Numbering('X');
            // Warehouse 95 becomes the main one for branch 95.
            Sql("update s_magazyn set glowny_dla_filii = 'T', filia_id = 95 where nr_magazynu = 95");
            Sql("update pozycja set doksp_id = null where kontr_id = 95141");
            // Branch 95 is made the head office and currency 95 the default for this test; the previous ones come back after it.
            var centrala = Sql("select string_agg(filia_id::text, ',') from s_filia where centrala = 'T'") as string;
            var waluta = Sql("select string_agg(nr_waluty::text, ',') from s_waluta where domyslna = 'T'") as string;
            // Only the current head offices and branch 95 are touched, leaving branch 95 as the
            // single head office; currencies are swapped the same way.
            Sql("update s_filia set centrala = case when filia_id = 95 then 'T' else 'N' end where centrala = 'T' or filia_id = 95");
            Sql("update s_waluta set domyslna = case when nr_waluty = 95 then 'T' else 'N' end where domyslna = 'T' or nr_waluty = 95");
            try
            {
                // One of the 2 pieces on the WZ line is removed, and IloscPozostala 1 is what
                // stays.
                var item = new SelroTro.Ogolne.Dto.Magazyn.PozycjaUsuwanaDokumentWz
                {
                    IdPozycji = poz, DokMagId = 95141, IloscPozostala = 1, IloscUsuwana = 1, CenaNetto = 10, VatProcent = 23, Nazwa = "Art 95141",
                    Docelowo = 'F', NumerCyvedor = new SelroTro.Ogolne.ValueObjects.Artykuly.NumerCyvedor("T95", "A95141")
                };
                sv.UsunBrakiMagazynowe(new SelroTro.MotoDB.Documents.Commands.UsunBrakiMagazynoweCommand { KontrahentId = 95141, UserId = 95141, DokMagId = 95141, PozycjeWzDoUsuniecia = new[] { item } });
                // The WZ line drops to 1, and a reservation of kind X for the contractor holds the
                // removed piece.
                Assert.Equal(1m, Convert.ToDecimal(Sql("select ilosc from pozycja where poz_id = :p0", poz)));
                Assert.Equal(1m, Convert.ToDecimal(Sql("select sum(p.ilosc) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.rodzaj = 'X' and d.kontr_id = 95141")));
            }
            finally
            {
                // The restore runs even when an assertion fails: a saved list 1,3 becomes ,1,3,
                // and matches %,1,% and %,3,%, all other rows get N, and an empty list sets N
                // everywhere.
                Sql("update s_filia set centrala = case when ',' || :p0 || ',' like '%,' || filia_id || ',%' then 'T' else 'N' end", centrala ?? "");
                Sql("update s_waluta set domyslna = case when ',' || :p0 || ',' like '%,' || nr_waluty || ',%' then 'T' else 'N' end", waluta ?? "");
            }
        }

        [Fact]
        public void ReservationInForeignCurrencyGetsItsPriceInTheDefaultCurrency()
        {
            // One stub serves as all three dependencies, so the reservation the builder passes on
            // can be read back.
            var repo = new ReservationRepository();
            var builder = new SelroTro.MotoDB.Documents.Models.RezerwacjaBuilder(new SelroTro.Ogolne.Abstractions.Uzytkownik.SimpleCurrentUserProvider(1), repo, repo, repo);
            builder.AddItem(new SelroTro.Ogolne.Dto.Magazyn.PozycjaRezerwacjiDto { CenaNetto = 10, Ilosc = 1 });
            // Currency 95 has rate 4.5: net 10 stays in CenaNetto and 10 x 4.5 = 45 goes to
            // CenaNettoWalutaDomyslna.
            builder.Build(95, new SelroTro.Ogolne.Dto.Slowniki.FiliaDto { FiliaId = 95, MagazynGlownyNr = 95 }, new SelroTro.Ogolne.Dto.Slowniki.WalutaDto { NumerWaluty = 95, Kurs = 4.5m });
            Assert.Equal(10m, repo.Reserved.CenaNetto);
            Assert.Equal(45m, repo.Reserved.CenaNettoWalutaDomyslna);
        }

        /// <summary>Takes the reservation that the builder hands on, for any article.</summary>
        class ReservationRepository : SelroTro.Ogolne.Abstractions.Articles.IArticleRepository, SelroTro.Ogolne.Abstractions.Sprzedaz.IRezerwacjaRepozytorium, SelroTro.Ogolne.Abstractions.Blokady.IBlokadyManager
        {
            /// <summary>
            /// Holds the parameters of the last RezerwacjaArtykuluNaMagazynie call; null until
            /// then.
            /// </summary>
            public SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters.RezerwacjaArtykuluNaMagazynieParams Reserved;
            /// <summary>
            /// These members return fixed values, article id 1, base price 0 and reservation id 1,
            /// without touching a database.
            /// </summary>
            public int ZwrocNumerArtykulu(SelroTro.Ogolne.ValueObjects.Artykuly.NumerCyvedor numerCyvedor) => 1;
            public decimal QueryBasePrice(int articleId) => 0;
            public SelroTro.Ogolne.Dto.Artykuly.NumerCyvedorDto ZwrocPrefiksIndeks(int artId) => null;
            public int UtworzNowaRezerwacje(int filia_id, int kontr_id, bool drukowanie_uwag, int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu, int id_tabeli_kursu, char docelowo) => 1;
            public SelroTro.Ogolne.Abstractions.Sprzedaz.Results.RezerwacjaArtykuluNaMagazynieResult RezerwacjaArtykuluNaMagazynie(SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters.RezerwacjaArtykuluNaMagazynieParams param)
            {
                Reserved = param;
                return new SelroTro.Ogolne.Abstractions.Sprzedaz.Results.RezerwacjaArtykuluNaMagazynieResult();
            }
            /// <summary>
            /// Releasing the lock does nothing in the stub.
            /// </summary>
            public void ZwolnijDokumentMagDoEdycjiBezLogowania(int dok_id) { }
        }

        [Fact]
        public void ReceiptIsFollowedToSalesDocumentsItFed()
        {
            var sv = new SVDokument();
            Setup(95150);
            // Receipt 95151 feeds line pfa of document 95152, kind Z, through pozycja_zrodlo; pfa
            // targets N.
            Sql("insert into dokument_mag(dokmag_id, kontr_id, numer, rodzaj, status, kurs, nr_magazynu) values (95151, 95150, 'T95/PZ/95151', 'P', 'W', 1, 95)");
            Sql("insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, status, nr_waluty, kurs, data_wystawienia) values (95152, 95150, 'T95/Z/95152', 'Z', 'W', 95, 1, '2026-03-06')");
            int pz = Convert.ToInt32(Sql("insert into pozycja(dokmag_id, art_id, kontr_id, nr_magazynu_poz, ilosc, cena, status) values (95151, 95150, 95150, 95, 5, 6, 'O') returning poz_id"));
            int pfa = Convert.ToInt32(Sql("insert into pozycja(doksp_id, art_id, kontr_id, nr_magazynu_poz, ilosc, cena, status, zrodlo, docelowo) values (95152, 95150, 95150, 95, 1, 9, 'O', 'W', 'N') returning poz_id"));
            // A line of the same document taken from a receipt ('P') is the bridge for target 'N'.
            Sql("insert into pozycja(doksp_id, art_id, kontr_id, nr_magazynu_poz, ilosc, cena, status, zrodlo) values (95152, 95150, 95150, 95, 1, 9, 'O', 'P')");
            Sql("delete from pozycja_zrodlo where poz_id = :p0; insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (:p0, :p1, 1)", pfa, pz);
            // The walk from the receipt reaches document 95152, given as a string starting with
            // its number.
            var docs = sv.ZwrocDokumentyDoceloweDlaPZ(95151);
            Assert.StartsWith("T95/Z/95152|", docs.Single());
            // A line with no target code has no bridge: the walk ends at its own document.
            Sql("update pozycja set docelowo = null where poz_id = :p0", pfa);
            // With the target cleared the walk stops at the same document, so the result is
            // unchanged.
            Assert.StartsWith("T95/Z/95152|", sv.ZwrocDokumentyDoceloweDlaPZ(95151).Single());
        }

        [Fact]
        public void WzIsRepricedForItsContractor()
        {
            var sv = new SVDokument();
            Setup(95137);
            // ustawienia gets a row with minimum margin 0 if it has none, and an existing value is
            // kept.
            Sql("insert into ustawienia(marza_minimalna) select 0 where not exists (select 1 from ustawienia); update ustawienia set marza_minimalna = coalesce(marza_minimalna, '0')");
            // Rate table 95951 of kind B, valid from today, gives rate 1 to currency 1 and
            // currency 95; it is removed again after the check.
            Sql(@"delete from kurs where id_tabeli = 95951; delete from tabela_kursow where id_tabeli = 95951;
                  insert into tabela_kursow(id_tabeli, rodzaj, numer_tabeli, data_obowiazywania) values (95951, 'B', 'T95', current_date);
                  insert into kurs(id_tabeli, nr_waluty, kurs) values (95951, 1, 1), (95951, 95, 1)");
            // With base price 12 the WZ line of 2 pieces is repriced to 12: net 24, VAT 23 percent
            // 5.52, gross 29.52.
            Sql("update artykul set cena_bazowa = 12, podstawowa_cena_zbytu = 12 where art_id = 95137");
            Sql("update pozycja set doksp_id = null where kontr_id = 95137");
            try
            {
                Assert.True(sv.PrzeliczCenyNaWZ(95137, 95137, 95137, 0));
                Assert.Equal("12.0000|5.52|29.52", Sql("select cena || '|' || wartosc_vat || '|' || wartosc_brutto from pozycja where kontr_id = 95137"));
            }
            finally { Sql("delete from kurs where id_tabeli = 95951; delete from tabela_kursow where id_tabeli = 95951"); }
        }

        [Fact]
        public void SplitPaymentArticleMarksWarehouseDocument()
        {
            var sv = new SVDokument();
            Setup(95138);
            // The WZ is flagged only once its article has mpp set to T.
            Assert.False(sv.CheckDocumentWithMpp(95138));
            Sql("update artykul set mpp = 'T' where art_id = 95138");
            Assert.True(sv.CheckDocumentWithMpp(95138));
        }

        [Fact]
        public void PreparedCorrectionIsRemovedAndInvoiceUnmarked()
        {
            var sv = new SVDokument();
            int poz = Setup(95139);
            // znacznik 7 has bit 1 set; after the prepared correction is removed it reads 6, which
            // is 7 & ~1.
            Sql("update dokument_sp set znacznik = 7 where doksp_id = 95139");
            Sql("insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, status, id_powiazanego, skonto) values (95160, 95139, 'T95/K/95160', 'K', 'Z', 95139, 0)");
            // The correction line points at the Setup line by koryg_id, with quantity 2 before and
            // after and price 10 before, 9 after.
            Sql("insert into pozycja(doksp_id, art_id, kontr_id, nr_magazynu_poz, ilosc, ilosc_przed, cena, cena_przed, nr_stawki_vat, status, koryg_id) values (95160, 95139, 95139, 95, 2, 2, 9, 10, 95, 'K', :p0)", poz);
            // The call returns true and deletes the correction header.
            Assert.True(sv.UsunKorektePrzygot(95160, 95139, 95139, 0, 95));
            Assert.Equal(0L, Sql("select count(*) from dokument_sp where doksp_id = 95160"));
            Assert.Equal(6, Convert.ToInt32(Sql("select znacznik from dokument_sp where doksp_id = 95139")));
        }

        [Fact]
        public void PurchaseDocumentEditReachesReceiptAndSupplierInvoice()
        {
            var sv = new SVDokument();
            Setup(95161);
            // The receipt 95161 (as 'P') is linked through its line to the purchase document 95161 (as 'D').
            Sql("update dokument_mag set rodzaj = 'P' where dokmag_id = 95161; update dokument_sp set rodzaj = 'D' where doksp_id = 95161");
            // The edit writes supplier number and due date to purchase document D, and remarks and
            // supplier number to receipt P.
            Assert.True(sv.EdytujDokumentPZ(95161, 95, new DateTime(2026, 6, 1), "T95 pz", 'T', "FD/95161", DateTime.MinValue, 95161));
            Assert.Equal("FD/95161|2026-06-01", Sql("select nr_fakt_dostawcy || '|' || to_char(termin_platnosci, 'YYYY-MM-DD') from dokument_sp where doksp_id = 95161"));
            Assert.Equal("T95 pz|FD/95161", Sql("select uwagi || '|' || nr_fakt_dostawcy from dokument_mag where dokmag_id = 95161"));
            // A missing document returns false.
            Assert.False(sv.EdytujDokumentPZ(95999, 95, DateTime.MinValue, "", 'N', "", DateTime.MinValue, 95161));
        }

        [Fact]
        public void SupplierPortalInvoiceLinesCarryDiscountedPrice()
        {
            var sv = new SVDokument();
            Setup(95162);
            // Skonto 2.5 lowers price 10 to 10 x 0.975 = 9.75; the lines are read by document id
            // with null as first argument.
            Sql("update dokument_sp set skonto = 2.5 where doksp_id = 95162");
            var line = sv.ZwrocPozycjeFakturyDostawcy(null, 95162).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(9.75m, Convert.ToDecimal(line["cena"]));
            Assert.Equal("A95162", line["indeks"]);
        }

        [Fact]
        public void SourceReceiptAndSupplierInvoiceOfLineAreTraced()
        {
            var sv = new SVDokument();
            int poz = Setup(95163);
            // Purchase document (D) 95164 with its receipt (P) 95164 holding the source line.
            Sql("insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, status, nr_waluty, kurs, nr_fakt_dostawcy) values (95164, 95163, 'T95/PZD/95164', 'D', 'W', 95, 1, 'FD/95164')");
            Sql("insert into dokument_mag(dokmag_id, kontr_id, numer, rodzaj, status, kurs, nr_magazynu, nr_fakt_dostawcy, data_wystawienia) values (95164, 95163, 'T95/PZ/95164', 'P', 'W', 1, 95, 'FD/95164', '2026-02-01')");
            // The source line, 5 x 6, sits under both the D and P documents; pozycja_zrodlo ties 2
            // of it to the Setup line.
            int pz = Convert.ToInt32(Sql("insert into pozycja(doksp_id, dokmag_id, art_id, kontr_id, nr_magazynu_poz, ilosc, cena, status) values (95164, 95164, 95163, 95163, 95, 5, 6, 'O') returning poz_id"));
            Sql("delete from pozycja_zrodlo where poz_id = :p0; insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (:p0, :p1, 2)", poz, pz);

            // Each source gives one entry with receipt id and number, supplier invoice number and
            // purchase price 6, shown without decimals.
            var d = sv.ZwrocDaneDostawyPozycji(poz).Single();
            Assert.Equal(pz, d.PzId);
            Assert.Equal("T95/PZ/95164|FD/95164|6", d.NumerPz + "|" + d.NumerFaDost + "|" + d.CenaZakupu.ToString("0"));

            // The invoice line treated as a ZD line: its source is the receipt and the supplier invoice behind it.
            var zd = sv.ZwrocDaneZrodloweDokumentuZD(95163).Single();
            // The string ends with the supplier invoice number and the receipt number behind the
            // line.
            Assert.EndsWith("|T95|FD/95164|T95/PZ/95164", zd);
        }

        [Fact]
        public void InvoiceLinesMoveToReceiptAndBothAreTotalled()
        {
            var sv = new SVDokument();
            Setup(95165);
            // Receipt 95166 of kind G starts with no lines.
            Sql("insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, status, nr_waluty, kurs, skonto, filia_id) values (95166, 95165, 'T95/PA/95166', 'G', 'W', 95, 1, 0, 95)");
            // Lines move to the receipt with target G, and both headers are totalled again:
            // invoice net 0.00, receipt net 20.00.
            Assert.True(sv.ZmienDokumentFakturaParagon(95165, 95166, "G", 0, 95165));
            Assert.Equal("95166|G", Sql("select doksp_id || '|' || docelowo from pozycja where kontr_id = 95165"));
            Assert.Equal("0.00|20.00", Sql("select (select netto from dokument_sp where doksp_id = 95165) || '|' || (select netto from dokument_sp where doksp_id = 95166)"));
        }
    }
}
