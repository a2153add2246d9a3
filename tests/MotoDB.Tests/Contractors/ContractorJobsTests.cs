/*
 * Integration tests drive the contractor, receivable, branch and user services against a live
 * database and check the results with direct SQL reads. Each fact works on its own block of ids
 * and codes around 915xx. It deletes leftovers from earlier runs before inserting its fixtures,
 * and removes most of its rows at the end. Where change history can appear after a call returns,
 * the fact polls the history tables instead of reading once. The Receivable helper gives each
 * payment fact one open invoice receivable under a single id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PBR.Enova.Repository.Models;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Dtos;
using SelroTro.MotoDB.Kontrahent.DiscoutGroup;
using SelroTro.MotoDB.Kontrahent.MigrationHelpers;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers;
using SelroTro.MotoDB.RODO;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.FeatureSwitch;
using SelroTro.Raporty.Models;
using Xunit;

namespace MotoDB.Tests.Contractors
{
    /// <summary>
    /// The class has no fields and xUnit builds a new instance for every fact, so the only state
    /// shared between facts is the database, kept apart by the distinct ids each fact uses.
    /// </summary>
    public class ContractorJobsTests
    {
        /// <summary>
        /// Pairs a column name with its new value; ZapiszKontrahenta takes an array of these as the
        /// new contractor's fields.
        /// </summary>
        static ContractorInsertParameterDto I(string f, object v) => new ContractorInsertParameterDto { Field = f, NewValue = v };
        /// <summary>
        /// The update counterpart also carries the previous value; the history check expects old
        /// and new to come back joined as stara&gt;nowa.
        /// </summary>
        static ContractorUpdateParameterDto U(string f, object v, object old) => new ContractorUpdateParameterDto { Field = f, NewValue = v, OldValue = old };

        [Fact]
        public void ContractorIsCreatedUpdatedAndCopiedWithDiscounts()
        {
            // The LIKE prefixes remove the created contractor, its renamed form and its "_1" copy
            // from an earlier run. Without this, the first save would meet an existing short name.
            Db.Exec("delete from kontrahent where skrot like 'Nowy9150%' or skrot like 'Zmieniony9150%'; delete from s_grupa_rabatowa where nr_grupy_rabatowej = 91501");
            // The dictionary key passed to ZapiszKontrahenta below refers to this discount group
            // number.
            Db.Exec("insert into s_grupa_rabatowa (nr_grupy_rabatowej, nazwa, edycja) values (91501, 'G91501', 'T')");
            // The insert runs only when no KONTRAHENT row exists, so an existing registration
            // keeps its own number. The history query joins historia to h_tabele by that name.
            Db.Exec("insert into h_tabele (nr_tabeli, nazwa, h_nazwa) select 91501, 'KONTRAHENT', 'h_zmiany' where not exists (select 1 from h_tabele where nazwa = 'KONTRAHENT')");
            var sv = new SVKontrahent();
            // Contractor 91502 is prepared with mpf = 'T' so the save below, which also sends mpf
            // T, can be seen taking the flag away from it.
            Db.Contractor(91502, "T91502", "mpf = 'T'");
            var values = new[] { I("skrot", "Nowy91501"), I("nazwa", "Nowy 91501"), I("fiks", "F91501"), I("nip", "9150100000"), I("mpf", "T") };
            // "7,5|T" is read back as a 7.5 percent discount with kurs_specjalny 'T', written with
            // a decimal comma. "91501|4" becomes a minimum margin of 4. The first save is expected
            // to answer 'o' and return the new id.
            Assert.Equal('o', sv.ZapiszKontrahenta(values, "Nowy91501", new Dictionary<int, string> { { 91501, "7,5|T" } }, new int[0], new[] { "91501|4" }, 1, null, out int id));
            // Saving the same values under the same short name is expected to answer 's' rather
            // than 'o'; the returned id is ignored.
            Assert.Equal('s', sv.ZapiszKontrahenta(values, "Nowy91501", new Dictionary<int, string>(), new int[0], new string[0], 1, null, out _));
            Assert.Equal(7.5m, Db.Scalar<decimal>("select rabat_procentowy from rabat where kontr_id = :id and kurs_specjalny = 'T'", new { id }));
            Assert.Equal(4m, Db.Scalar<decimal>("select min_marza from kontr_min_marza where kontr_id = :id", new { id }));
            // After the save, only the new contractor holds the flag: 91502 reads 'N', and
            // ZwrocKontrahentaMpf on a fresh service instance returns the new id.
            Assert.Equal("N", Db.Scalar<string>("select mpf from kontrahent where kontr_id = 91502"));
            Assert.Equal(id, new SVKontrahent().ZwrocKontrahentaMpf());

            // This warehouse document still carries the old short name, so the rename can be
            // checked on documents as well as on the contractor row.
            Db.Exec("insert into dokument_mag (kontr_id, kontr_skrot, rodzaj, status) values (:id, 'Nowy91501', 'W', 'S')", new { id });
            var upd = new List<ContractorUpdateParameterDto> { U("skrot", "Zmieniony91501", "Nowy91501") };
            // The same rename is sent twice, differing only in the fifth argument. With true the
            // call is expected to answer 'o'; with false it is expected to answer 'z'.
            Assert.Equal('o', sv.AktualizujKontrahenta(id, upd, "Zmieniony91501", "Nowy91501", true, 0, 1, null, null));
            Assert.Equal('z', sv.AktualizujKontrahenta(id, upd, "Zmieniony91501", "Nowy91501", false, 0, 1, null, null));
            Assert.Equal("Zmieniony91501", Db.Scalar<string>("select kontr_skrot from dokument_mag where kontr_id = :id", new { id }));
            string hist = null;
            // The read is retried up to 50 times with 100 ms pauses, about 5 seconds in all. The
            // pause sits in the loop's iterator, so it also runs once after a successful read.
            for (int i = 0; i < 50 && hist == null; i++, System.Threading.Thread.Sleep(100))
                hist = Db.Scalar<string>(@"select z.stara || '>' || z.nowa from historia h join h_tabele t on t.nr_tabeli = h.nr_tabeli and t.nazwa = 'KONTRAHENT'
                    join h_zmiany z on z.hist_id = h.hist_id where h.klucz = :id and z.nazwa_pola = 'skrot'", new { id });
            Assert.Equal("Nowy91501>Zmieniony91501", hist);

            // The copy is expected to get a higher id, an empty fiks, the current short name plus
            // "_1", and the same 7.5 discount.
            int copy = sv.KopiujKontrahenta(id, 1);
            Assert.True(copy > id);
            Assert.Equal("Zmieniony91501_1", Db.Scalar<string>("select skrot from kontrahent where kontr_id = :copy and fiks = ''", new { copy }));
            Assert.Equal(7.5m, Db.Scalar<decimal>("select rabat_procentowy from rabat where kontr_id = :copy", new { copy }));
            // No table named kt_z may be left in the database after the copy.
            Assert.Equal(0, Db.Scalar<int>("select count(*) from pg_tables where tablename = 'kt_z'"));
            // Documents, discounts and margins are deleted before the contractors they refer to,
            // and 91502 is removed as well.
            Db.Exec("delete from dokument_mag where kontr_id = :id; delete from rabat where kontr_id in (:id, :copy); delete from kontr_min_marza where kontr_id = :id; delete from kontrahent where kontr_id in (:id, :copy, 91502)", new { id, copy });
        }

        [Fact]
        public void UpdateKeepsThePreviousInvoiceDataWithAQuoteInTheHistory()
        {
            Db.Contractor(91503, "T91503");
            // Earlier history rows for 91503 are removed so the single-row read below can only see
            // what this update writes.
            Db.Exec("delete from kontrahent_hist where kontr_id = 91503");
            // The old invoice name deliberately contains an apostrophe and an ampersand.
            var upd = new List<ContractorUpdateParameterDto> { U("f_nazwa", "Nowa 91503", "O'Brien & Grant") };
            // The eighth argument is a ready SQL value list of the previous invoice data, so the
            // apostrophe is doubled inside its literal. The stored row must hold the single-quote
            // form, the town and the fiks taken from that list.
            Assert.Equal('o', new SVKontrahent().AktualizujKontrahenta(91503, upd, "T91503", "T91503", false, 0, 1,
                "'O''Brien & Grant', 'Kraków', '30-001', 'Długa 1', 'PL', '9150300000', 'F91503'", null));
            Assert.Equal("O'Brien & Grant|Kraków|F91503", Db.Scalar<string>("select f_nazwa || '|' || f_miejscowosc || '|' || fiks from kontrahent_hist where kontr_id = 91503"));
            Db.Exec("delete from kontrahent_hist where kontr_id = 91503; delete from kontrahent where kontr_id = 91503");
        }

        [Fact]
        public void OverdueDebtSumsBlockingReceivablesOfAllBranchesOfTheNip()
        {
            // Both contractors share nip and nipx, which makes them branches of one taxpayer for
            // the nip-wide queries.
            Db.Contractor(91511, "T91511", "nip = '9151100000', nipx = '9151100000'");
            Db.Contractor(91512, "T91512", "nip = '9151100000', nipx = '9151100000'");
            Db.Exec("delete from wierzytelnosc where kontr_id in (91511, 91512); delete from dokument_sp where doksp_id in (91511, 91512, 91513); delete from s_sposob_platnosci where nr_sposobu_platnosci = 91511");
            Db.Exec("delete from dokument_mag where kontr_id in (91511, 91512)");
            // The payment method is marked zadluzajacy 'T', and all three sales documents use it.
            Db.Exec("insert into s_sposob_platnosci (nr_sposobu_platnosci, nazwa, zadluzajacy) values (91511, 'przelew', 'T')");
            // Documents 91511 and 91512 are blocking; 91513 is not, so its receivable should not
            // count.
            Db.Exec("insert into dokument_sp (doksp_id, kontr_id, nr_sposobu_platnosci, blokujacy) values (91511, 91511, 91511, 'T'), (91512, 91512, 91511, 'T'), (91513, 91512, 91511, 'N')");
            // Traced into the expectations: 91511 owes 100 − 40 = 60, due 10 days ago; 91512 owes
            // 50, due 3 days ago. The 70 on non-blocking document 91513 and the fully paid 80
            // marked 'T' are left out.
            Db.Exec(@"insert into wierzytelnosc (doksp_id, kontr_id, typ, wartosc, wartoscpln, splacona_kwota_pln, termin_platnosci, splacona) values
                (91511, 91511, 'W', 100, 100, 40, current_date - 10, 'C'), (91512, 91512, 'W', 50, 50, 0, current_date - 3, 'N'),
                (91513, 91512, 'W', 70, 70, 0, current_date - 30, 'N'), (91512, 91512, 'W', 80, 80, 80, current_date - 40, 'T')");
            // An unfinished warehouse document of 91512, issued 6 days ago. The last field of both
            // overdue strings below is 6, matching its age.
            Db.Exec("insert into dokument_mag (kontr_id, rodzaj, status, data_wystawienia) values (91512, 'W', 'Z', current_date - 6)");
            var sv = new SVKontrahent();
            // Queried by nip, the result covers both branches: the greatest delay is 10 days and
            // the outstanding sum is 60 + 50 = 110.00.
            Assert.Equal("10|110.00|0|6", sv.ZwrocAktualnePrzeterminowanie(91511, "9151100000", false, 0, out _));
            // With an empty nip only 91512 counts: a 3-day delay and 50.00 outstanding.
            Assert.Equal("3|50.00|0|6", sv.ZwrocAktualnePrzeterminowanie(91512, "", false, 0, out _));
            Assert.False(sv.CzyBlokadaKontrahenta(91511));
            // A limit of 70 is still above the 60 owed, so no block is expected yet.
            Db.Exec("update kontrahent set max_kwota_niesplacona = 70 where kontr_id = 91511");
            Assert.False(sv.CzyBlokadaKontrahenta(91511));
            // The limit of 70 and the debt of 60 belong to 91511 alone, not to the 110 of the
            // whole nip.
            Assert.True(sv.ZwrocLimityKupieckie(sv.ZwrocKontrahenta(91511), out decimal limit, out decimal debt));
            Assert.Equal((70m, 60m), (limit, debt));
            // blokada_nip 'T' blocks the contractor even though the limit is not exceeded.
            Db.Exec("update kontrahent set blokada_nip = 'T' where kontr_id = 91511");
            Assert.True(sv.CzyBlokadaKontrahenta(91511));
            // With the amount limit cleared and at most 9 overdue days allowed, the receivable
            // that is 10 days overdue blocks the contractor.
            Db.Exec("update kontrahent set blokada_nip = 'N', max_kwota_niesplacona = 0, max_przeterminowanie_faktury = 9 where kontr_id = 91511");
            Assert.True(sv.CzyBlokadaKontrahenta(91511));
            // An unlock of kind 'T' dated tomorrow, with rodzaj_blokady 'U', is expected to lift
            // that block.
            Db.Exec("update kontrahent set rodzaj_blokady = 'U', rodzaj_odblokowania = 'T', data_odblokowania = current_date + 1 where kontr_id = 91511");
            Assert.False(sv.CzyBlokadaKontrahenta(91511));
            // Only the warehouse documents are removed here; the other fixtures are deleted at the
            // start of the next run.
            Db.Exec("delete from dokument_mag where kontr_id in (91511, 91512)");
        }

        /// <summary>
        /// Sets up contractor id with one open receivable of kwota, issued today and due in 14
        /// days. The receivable has its own debt-making payment method and sales document, all
        /// numbered id, with the same value in currency and PLN.
        /// </summary>
        static void Receivable(int id, string numer, decimal kwota)
        {
            Db.Contractor(id, "T" + id);
            // Payments are deleted first because their subquery finds them through the
            // receivables. Deleting the receivables first would leave the payments behind.
            Db.Exec("delete from wierzytelnosc_splata where wierz_id in (select wierz_id from wierzytelnosc where kontr_id = :id); delete from wierzytelnosc where kontr_id = :id; delete from dokument_sp where doksp_id = :id; delete from s_sposob_platnosci where nr_sposobu_platnosci = :id", new { id });
            Db.Exec("insert into s_sposob_platnosci (nr_sposobu_platnosci, nazwa, zadluzajacy) values (:id, 'przelew', 'T')", new { id });
            Db.Exec("insert into dokument_sp (doksp_id, kontr_id, numer, nr_sposobu_platnosci, netto, vat) values (:id, :id, :numer, :id, :kwota, 0)", new { id, numer, kwota });
            Db.Exec("insert into wierzytelnosc (doksp_id, kontr_id, kontr_skrot, numer, typ, rodzaj, wartosc, wartoscpln, data_wystawienia, termin_platnosci, nr_sposobu_platnosci, filia_id) values (:id, :id, 'T' || :id::text, :numer, 'W', 'F', :kwota, :kwota, current_date, current_date + 14, :id, :id)", new { id, numer, kwota });
        }

        [Fact]
        public void ReceivableIsListedPaidInPartAndThePaymentReversed()
        {
            Receivable(91521, "FV/91521", 200);
            var sv = new SVWierzytelnosc();
            int wierz = Db.Scalar<int>("select wierz_id from wierzytelnosc where kontr_id = 91521");
            Assert.Equal(200m, Convert.ToDecimal(sv.ZwrocWierzytelnosciKontrahenta(new[] { 91521 }, 0, 0).Rows[0]["wartosc"]));
            // A 150 payment on 200 is expected to leave 50 open and set splacona to 'C'.
            Assert.True(sv.ZapiszSplate(wierz, 150, 150, DateTime.Today, false, 'N', 1, 91521));
            var open = sv.ZwrocWierzytelnosciKontrahenta(new[] { 91521 }, 0, 91521);
            Assert.Equal(50m, Convert.ToDecimal(open.Rows[0]["wartosc"]));
            Assert.Equal("C", Db.Scalar<string>("select splacona from wierzytelnosc where wierz_id = :wierz", new { wierz }));
            // With 'N' in the tenth argument the page has exactly one row, containing the document
            // number; with 'T' the page is empty.
            var page = sv.ZwrocWierzytelnosciStrona(0, "numer", "", true, 'W', 10, 91521, 'N', false, new[] { 91521 }, false, 0, true, "", "", "");
            Assert.Contains("FV/91521", Assert.Single(page));
            Assert.Empty(sv.ZwrocWierzytelnosciStrona(0, "numer", "", true, 'W', 10, 91521, 'T', false, new[] { 91521 }, false, 0, true, "", "", ""));
            int splata = Db.Scalar<int>("select splata_id from wierzytelnosc_splata where wierz_id = :wierz", new { wierz });
            // Removing the only payment brings splacona_kwota back to 0.
            Assert.True(sv.UsunSplate(splata, wierz, 'C', 1));
            Assert.Equal(0m, Db.Scalar<decimal>("select splacona_kwota from wierzytelnosc where wierz_id = :wierz", new { wierz }));
            // Paying the full 200 removes the receivable from the contractor's list.
            Assert.True(sv.ZapiszSplate(wierz, 200, 200, DateTime.Today, true, 'N', 1, 91521));
            Assert.Equal(0, sv.ZwrocWierzytelnosciKontrahenta(new[] { 91521 }, 0, 0).Rows.Count);
            // The second overpayment replaces the first: 40 is read back, not 65.
            sv.ZapiszNadplateKontrahenta(91521, 25);
            sv.ZapiszNadplateKontrahenta(91521, 40);
            Assert.Equal(40m, sv.ZwrocNadplateKontrahenta(91521));
            // Setting 0 with 'T' leaves no overpayment.
            sv.AktualizujNadplateKontrahenta(91521, 0, 'T');
            Assert.Equal(0m, sv.ZwrocNadplateKontrahenta(91521));
        }

        [Fact]
        public void EditedCumulativeCorrectionIsMirroredIntoTheRegister()
        {
            // The mirror row in wierzytelnosc has rodzaj '@' and value −123 = −100 net + −23 VAT,
            // the same as the correction.
            Db.Exec("delete from wierzytelnosc where zbiorcza_id = 91531; delete from korekta_zbiorcza where zbiorcza_id = 91531");
            Db.Exec(@"insert into korekta_zbiorcza (zbiorcza_id, numer, kontr_id, termin_platnosci, netto, vat, netto_pln, vat_pln, uwagi, drukowanie_uwag)
                      values (91531, 'KZ/91531', 91531, current_date + 14, -100, -23, -100, -23, 'stare', 'N');
                      insert into wierzytelnosc (zbiorcza_id, kontr_id, numer, rodzaj, wartosc, wartoscpln, uwagi) values (91531, 91531, 'KZ/91531', '@', -123, -123, 'stare')");
            try
            {
                // Editing only the notes is expected to copy them to the receivable and keep its
                // value. trim_scale drops trailing zeros, so −123.00 reads as "-123".
                Assert.True(new SVDokument().EdytujDokumentKorektaZbiorcza(91531, "nowe", 'N', 1));
                Assert.Equal("nowe|-123", Db.Scalar<string>("select uwagi || '|' || trim_scale(wartoscpln) from wierzytelnosc where zbiorcza_id = 91531"));
            }
            finally { Db.Exec("delete from wierzytelnosc where zbiorcza_id = 91531; delete from korekta_zbiorcza where zbiorcza_id = 91531"); }
        }

        [Fact]
        public void DebtReportListsPaidReceivablesByPaymentDateAndMethod()
        {
            Receivable(91531, "FV/91531", 300);
            var sv = new SVWierzytelnosc();
            int wierz = Db.Scalar<int>("select wierz_id from wierzytelnosc where kontr_id = 91531");
            Assert.True(sv.ZapiszSplate(wierz, 300, 300, DateTime.Today, true, 'N', 1, 91531));
            // RaportType is a SQL list fragment of quoted types. The window from yesterday to
            // today includes today's payment.
            var crit = new RaportDebtDetalis { PaymentMethodID = 91531, RaportType = "'W','Z'", DateFrom = DateTime.Today.AddDays(-1), DateTo = DateTime.Today, ContID = 91531 };
            var r = Assert.Single(sv.RaportDebt(crit));
            Assert.Equal("FV/91531", r.DebtNumber);
            Assert.Equal(300m, r.RepaidValue);
            Assert.True(r.Repaid);
            // A single day five days back contains neither today's payment nor today's issue date,
            // so nothing is listed.
            crit.DateFrom = crit.DateTo = DateTime.Today.AddDays(-5);
            Assert.Empty(sv.RaportDebt(crit));
        }

        [Fact]
        public void EnovaPaymentReplacesThePaymentsOfTheDocument()
        {
            Receivable(91541, "FV/91541", 120);
            var sv = new SVWierzytelnosc();
            int wierz = Db.Scalar<int>("select wierz_id from wierzytelnosc where kontr_id = 91541");
            // A manual partial payment of 20 exists before the import.
            Assert.True(sv.ZapiszSplate(wierz, 20, 20, DateTime.Today, false, 'N', 1, 91541));
            // An Enova report of 120 with nothing remaining marks the receivable paid and
            // imported, with 120.00 paid. It leaves a single 120.00 payment row, so the earlier 20
            // is replaced rather than added.
            sv.UpdatePaymentEnova(new EnovaPayment { DocumentSymbol = "FV/91541", ExportDate = DateTime.Today, PaymentAmount = 120, PaymentAmountPLN = 120, Remaining = 0 });
            Assert.Equal("T|T|120.00", Db.Scalar<string>("select splacona || '|' || import || '|' || splacona_kwota from wierzytelnosc where wierz_id = :wierz", new { wierz }));
            Assert.Equal("120.00|T", Db.Scalar<string>("select string_agg(wartosc || '|' || import, ',') from wierzytelnosc_splata where wierz_id = :wierz", new { wierz }));
            // A later report showing 120 remaining turns the receivable back to 'N'.
            sv.UpdatePaymentEnova(new EnovaPayment { DocumentSymbol = "FV/91541", ExportDate = DateTime.Today, PaymentAmount = 0, PaymentAmountPLN = 0, Remaining = 120 });
            Assert.Equal("N", Db.Scalar<string>("select splacona from wierzytelnosc where wierz_id = :wierz", new { wierz }));
        }

        [Fact]
        public void AddressMigrationCopiesLegacyColumnsAndCanBeUndone()
        {
            Db.Contractor(91551, "T91551", "miejscowosc = 'Gdańsk', kod = '80-001', ulica_nr = 'Długa 1', f_nazwa = 'Faktura', f_miejscowosc = 'Sopot', f_panstwo = 'PL'");
            Db.Exec("delete from address where kontr_id = 91551");
            // No migration method is called. The assertions right after construction already
            // expect the address rows to exist.
            var m = new Contractor_AddressMigrator();
            // Type 'C' takes the city from miejscowosc and type 'I' takes it from f_miejscowosc;
            // no 'D' row is expected.
            Assert.Equal("Gdańsk|C", Db.Scalar<string>("select city || '|' || address_type from address where kontr_id = 91551 and address_type = 'C'"));
            Assert.Equal("Sopot", Db.Scalar<string>("select city from address where kontr_id = 91551 and address_type = 'I'"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from address where kontr_id = 91551 and address_type = 'D'"));
            // Afterwards no address of 91551 remains, including the two it made.
            m.DeleteNewlyCreatedAddresses();
            Assert.Equal(0, Db.Scalar<int>("select count(*) from address where kontr_id = 91551"));
        }

        [Fact]
        public void ChildBranchIsListedBeforeItsTechnicalContractorIsAssigned()
        {
            Db.Exec("delete from s_filia where skrot = 'B91571'; delete from filia_kontrahent_tech where filia_id_nadrzedna = 91570");
            // Aligns the branch id sequence with the highest existing filia_id so a generated id
            // cannot hit rows inserted with explicit ids. On an empty table max is null, greatest
            // ignores it, and 1 is used.
            Db.Exec("select setval('s_filia_filia_id_seq', greatest((select max(filia_id) from s_filia), 1))");
            var sv = new SVUzytkownik();
            // Each field is "column|value|type", with s for text and i for integer; the parent
            // branch 91570 is given directly.
            Assert.Equal('o', sv.ZapiszFilie(new List<string> { "skrot|B91571|s", "nazwa|Oddział 91571|s", "filia_id_nadrzedna|91570|i" }, "B91571"));
            int filia = Db.Scalar<int>("select filia_id from s_filia where skrot = 'B91571'");
            try
            {
                var podrzedna = Assert.Single(sv.ZwrocFiliePodrzedne(91570));
                // Before PrzypiszKontrTechDoFilii the child is listed with technical contractor 0,
                // and ZwrocKontrIdTechFilii answers false.
                Assert.Equal((filia, 0), (podrzedna.FiliaId, podrzedna.KontrahentTechniczny));
                Assert.False(sv.ZwrocKontrIdTechFilii(filia, out _, out _));
            }
            finally { Db.Exec("delete from filia_kontrahent_tech where filia_id = :filia; delete from s_filia where filia_id = :filia", new { filia }); }
        }

        [Fact]
        public void BranchIsAddedUpdatedGrantedToAUserAndDeleted()
        {
            // Removes both branch codes, the user with its grants, and the technical links under
            // parent 91560.
            Db.Exec("delete from s_filia where skrot in ('B91561', 'B91562'); delete from uzyt_filia where uzyt_id = 91561; delete from uzytkownik where uzyt_id = 91561; delete from filia_kontrahent_tech where filia_id_nadrzedna = 91560");
            Db.Exec("select setval('s_filia_filia_id_seq', greatest((select max(filia_id) from s_filia), 1))");
            Db.Exec("insert into uzytkownik (uzyt_id, login, nazwisko_imie) values (91561, 'u91561', 'U 91561')");
            var sv = new SVUzytkownik();
            Assert.Equal('o', sv.ZapiszFilie(new List<string> { "skrot|B91561|s", "nazwa|Oddział 91561|s", "filia_id_nadrzedna|91560|i" }, "B91561"));
            // Saving again under the same short name is expected to answer 's'.
            Assert.Equal('s', sv.ZapiszFilie(new List<string> { "skrot|B91561|s" }, "B91561"));
            int filia = Db.Scalar<int>("select filia_id from s_filia where skrot = 'B91561'");
            sv.PrzypiszKontrTechDoFilii(filia, 91561);
            // The parent comes from filia_id_nadrzedna given at save time, and the technical
            // contractor comes from the assignment just made.
            Assert.True(sv.ZwrocKontrIdTechFilii(filia, out int parent, out int tech));
            Assert.Equal((91560, 91561), (parent, tech));
            Assert.Equal(filia, Assert.Single(sv.ZwrocFiliePodrzedne(91560)).FiliaId);
            // Updates are passed as SQL assignment strings of the form column='value'.
            Assert.Equal('o', sv.AktualizujFilie(filia, new List<string> { "nazwa='Zmieniony 91561'" }, "B91561"));
            // The grant is given as "id|F". The third argument is expected to become the user's
            // own filia_id.
            Assert.True(sv.ZapiszFilieDlaUzytkownika(new[] { filia + "|F" }, 91561, filia));
            var rows = sv.ZwrocFilieDlaUzytkownika(91561, false);
            Assert.Equal("Zmieniony 91561", Assert.Single(rows.Rows.Cast<System.Data.DataRow>())["nazwa"]);
            Assert.Equal(filia, Db.Scalar<int>("select filia_id from uzytkownik where uzyt_id = 91561"));
            // UsersRepository is expected to key the branch's users by id, with 91561 as the only
            // one.
            using (var c = SVDBManager.OpenConnection())
                Assert.Equal(new[] { 91561 }, new SelroTro.MotoDB.Uzytkownik.UsersRepository(c).ZwrocUzytkownikow(filia).Keys.ToArray());
            var dto = new SelroTro.MotoDB.DanePodmiotu.DanePodmiotuDB(new SelroTro.MotoDB.DanePodmiotu.Queries()).ZwrocDane().Single(f => f.FiliaId == filia);
            Assert.Equal(("B91561", 91560), (dto.Skrot, dto.FiliaIdNadrzedna));
            sv.UsunFilie(filia);
            // The technical-contractor link is deleted here, by hand, after UsunFilie.
            Db.Exec("delete from filia_kontrahent_tech where filia_id = :filia", new { filia });
            Assert.Equal(0, Db.Scalar<int>("select count(*) from s_filia where filia_id = :filia", new { filia }));
        }

        [Fact]
        public void RodoSwitchReadsPeselFromTheAnonymisedSource()
        {
            Db.Contractor(91571, "T91571");
            Db.Exec("delete from kontr_pesel where kontr_id = 91571");
            var sv = new SVKontrahent();
            // Each entry is "0|number|first name|last name".
            Assert.True(sv.ZapiszNumeryPesel(91571, new[] { "0|71010112345|Jan|Nowak" }, 1));
            // The RODO sources are rebuilt on demand.
            Db.Exec("drop view anonimized_contractors_pesel");
            new SVInne().OdswiezWidokiRODO();
            // While the switch is active, ContractorsPesel names the anonymised view and the
            // number comes back as eleven asterisks.
            using (FeatureSwitch.Temporarily<RodoFeature>().Activate())
            {
                Assert.Equal("anonimized_contractors_pesel", RodoDataSources.ContractorsPesel);
                Assert.EndsWith("|***********|Jan|Nowak", Assert.Single(sv.ZwrocNumeryPesel(91571)));
            }
            // After the using block the plain table and the unmasked number are expected again.
            Assert.Equal("kontr_pesel", RodoDataSources.ContractorsPesel);
            Assert.EndsWith("|71010112345|Jan|Nowak", Assert.Single(sv.ZwrocNumeryPesel(91571)));
        }

        [Fact]
        public void MinMarginSyncCopiesOldMarginsToEveryPositionOfTheGroup()
        {
            // slgr_id is JSON; ->> extracts DiscoutGroupId as text, so it is compared with the
            // string '91581'.
            Db.Exec("delete from kontr_min_marza where kontr_id = 91581; delete from kontr_min_marza_ksztaltowanieceny where kontr_id = 91581; delete from slowniki_grupy_rabatowe where slgr_id ->> 'DiscoutGroupId' = '91581'");
            // One old margin of 6, inserted by column position.
            Db.Exec("insert into kontr_min_marza values (91581, 91581, 6)");
            // Two positions of group 91581, subgroups 1 and 2, are the targets of the copy.
            Db.Exec(@"insert into slowniki_grupy_rabatowe (slgr_id) values ('{""DiscoutGroupId"":91581,""SubGroupId"":1,""RotationId"":0,""PriceIntervalId"":0}'),
                ('{""DiscoutGroupId"":91581,""SubGroupId"":2,""RotationId"":0,""PriceIntervalId"":0}')");
            var conn = new SimpleConnectionHandler();
            var src = new ContractorMinMarginSource(conn, new DiscoutGroupSource());
            // After Synchronize, IsSynchronized must report true and each of the two positions
            // must carry the margin 6.
            src.Synchronize();
            Assert.True(src.IsSynchronized());
            var margins = new ContractorMinMarginHandler(src).GetAllProfileMargins(91581);
            Assert.Equal(new[] { 1, 2 }, margins.Select(x => x.GroupPosition.SubGroupId).OrderBy(x => x).ToArray());
            Assert.All(margins, x => Assert.Equal(6m, x.MarginValue));
            Db.Exec("delete from kontr_min_marza_ksztaltowanieceny where kontr_id = 91581; delete from slowniki_grupy_rabatowe where slgr_id ->> 'DiscoutGroupId' = '91581'");
        }

        [Fact]
        public void SmallLookupsGiveRouteSpecialPriceAndEnovaContractor()
        {
            Db.Contractor(91591, "T91591", "trasa_kod = 'R91', rodzaj_kraj = 'K', kod = '00-091', blokada_sprzedazy = 'TN', termin_platnosci = 14");
            Db.Exec("delete from dokument_mag where kontr_id = 91591; delete from cennik_kontrahenta where kontr_id = 91591");
            int dok = Db.Scalar<int>("insert into dokument_mag (kontr_id, rodzaj, status) values (91591, 'W', 'Z') returning dokmag_id");
            // Article 7 costs 12.5 from yesterday to tomorrow. The price of 9 for article 8 ended
            // yesterday, so GetSpecialPrice is expected to give 0 for it.
            Db.Exec("insert into cennik_kontrahenta values (91591, 7, 12.5, current_date - 1, current_date + 1), (91591, 8, 9, current_date - 9, current_date - 1)");
            using (var c = SVDBManager.OpenConnection())
            {
                var repo = new SelroTro.MotoDB.Kontrahent.Repositories.KontrahentRepozytorium(c);
                Assert.Equal("R91", repo.ZwrocTraseDoKontrahentaDlaDokumentuMagazynowego(dok));
                Assert.Equal(12.5m, repo.GetSpecialPrice(91591, 7));
                Assert.Equal(0m, repo.GetSpecialPrice(91591, 8));
                // A non-null edycja_id is set so the release can be seen clearing it to null.
                Db.Exec("update dokument_mag set edycja_id = 5 where dokmag_id = :dok", new { dok });
                new SelroTro.MotoDB.Blokady.BlokadyManager(c, new SVDokument()).ZwolnijDokumentMagDoEdycjiBezLogowania(dok);
                Assert.Null(Db.Scalar<int?>("select edycja_id from dokument_mag where dokmag_id = :dok", new { dok }));
            }
            // Looked up by fiks: rodzaj_kraj 'K' is expected as KRAJOWY with country PL, and
            // blokada_sprzedazy 'TN' as a true BlokadaSprzedazy.
            var e = new SVKontrahent().GetEnovaContractor("F91591");
            Assert.Equal("KRAJOWY|PL|00-091|14", $"{e.RodzajPodmiotu}|{e.AdresKodKraju}|{e.AdresKodPocztowy}|{e.Termin}");
            Assert.True(e.BlokadaSprzedazy);
            Db.Exec("delete from dokument_mag where kontr_id = 91591");
        }

        [Fact]
        public void ImportedPaymentIsBookedAndANegativeOneReversesIt()
        {
            Receivable(91595, "FV/91595", 80);
            var sv = new SVWierzytelnosc();
            // DocumentSyncId matches the sales document id that Receivable gave 91595, and the
            // date is passed as text.
            var pay = new SelroTro.MotoDB.Import.Payment { DocumentSyncId = 91595, Gross = 30, DocumentValue = 80, PaymentDate = DateTime.Today.ToString() };
            // 30 of 80 paid leaves the receivable partly paid, 'C'.
            Assert.Empty(sv.ImportPayments(new[] { pay }).Errors);
            Assert.Equal("C|30.00", Db.Scalar<string>("select splacona || '|' || splacona_kwota from wierzytelnosc where kontr_id = 91595"));
            pay.Gross = -30;
            // The second payment has no date or document value.
            var bad = new SelroTro.MotoDB.Import.Payment { DocumentSyncId = 91595, Gross = -7 };
            // Exactly one of the two payments fails. The final 0.00 with 'N' shows the −30
            // reversal was booked.
            Assert.Single(sv.ImportPayments(new[] { pay, bad }).Errors);
            Assert.Equal("N|0.00", Db.Scalar<string>("select splacona || '|' || splacona_kwota from wierzytelnosc where kontr_id = 91595"));
        }
    }
}
