/*
 * Exercises the per-employee turnover repositories on one day of data for seller U in branch 931.
 * Prepare builds two invoices' worth of lines, a receipt, an invoice and a receipt correction
 * issued by another user, a cancellation, a delivery-note line without a sales document, and two
 * receipts set apart by payment method or branch, each sales document with a receivable row.
 * Summary runs UserTurnoverReportRepository with a mode and inclusion flags and returns generator
 * params split into invoice, receipt, correction and cancellation lists. Details builds parameters
 * for UserTurnoverReportDetailsRepository, whose per-list methods are called one by one on a
 * shared connection; Ids sorts entry ids so assertions do not depend on query order.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.Reports.UserTurnovers;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Raporty;
using SelroTro.Ogolne.Dto.Raporty.Params;
using Xunit;

namespace MotoDB.Tests.Reports
{
    // Per-employee turnover; seller 93201, other user 93202, branch 931, documents/lines 93201-93209, article 93011 (prefix R3U).
    public class UserTurnoverTests
    {
        /// <summary>
        /// U is the seller under test; O issues lines and corrections that reach U's report only
        /// through lines of U they correct.
        /// </summary>
        const int U = 93201, O = 93202;
        static readonly DateTime Day = new DateTime(2031, 1, 15, 9, 0, 0);

        static void Prepare()
        {
            Db.Dictionaries();
            Db.Exec("delete from uzytkownik where uzyt_id in (93201, 93202); insert into uzytkownik (uzyt_id, nazwisko_imie) values (93201, 'Sprzedawca R3'), (93202, 'Inny R3')");
            Db.Article(93011, "R3U", stan: 10, sredniaCena: 4);
            Db.Exec("delete from dokument_mag where dokmag_id in (93201, 93202); insert into dokument_mag (dokmag_id, rodzaj, status, numer, data_wystawienia, filia_id, kurs, skonto, nr_magazynu) values " +
                    "(93201, '3', 'W', 'MAG/1', :Day, 931, 1, 0, 931), (93202, 'W', 'W', 'WZ/2', :Day, 931, 1, 0, 931)", new { Day });
            Db.Doc(93201, 'F', Day, sposob: 931); Db.Receivable(93201, "T");
            Db.Line(93201, 93201, 93011, 2, 10, U, dokmag: 93201);
            // This line on the same invoice belongs to O, so of this invoice only 93201 counts for
            // U.
            Db.Line(93202, 93201, 93011, 1, 5, O, dokmag: 93201);
            Db.Doc(93202, 'G', Day, sposob: 931); Db.Receivable(93202, "T");
            Db.Line(93203, 93202, 93011, 1, 20, U, dokmag: 93201);
            // corrections issued by another user count for the seller of the corrected line
            Db.Doc(93203, 'K', Day, sposob: 931); Db.Receivable(93203, "T");
            Db.Line(93204, 93203, 93011, 1, 10, O, "K", koryg: 93201, iloscPrzed: 2, cenaPrzed: 10);
            Db.Doc(93204, 'T', Day, sposob: 931); Db.Receivable(93204, "T");
            Db.Line(93205, 93204, 93011, 0, 20, O, "K", koryg: 93203, iloscPrzed: 1, cenaPrzed: 20);
            // cancellation of the receipt line
            Db.Doc(93205, 'J', Day, sposob: 931); Db.Receivable(93205, "T");
            // Expected as the single cancellation, with SalesReceipt as the cancelled type.
            Db.Line(93206, 93205, 93011, 0, 20, U, "K", koryg: 93203, iloscPrzed: 1, cenaPrzed: 20);
            // delivery note without a sales document
            Db.Line(93207, null, 93011, 3, 7, U, dokmag: 93202);
            // receipt paid in cash, and one of another branch
            Db.Doc(93206, 'G', Day, sposob: 932); Db.Receivable(93206, "T");
            // Counted in settlement and expedient modes but left out in the payment and technical
            // modes.
            Db.Line(93208, 93206, 93011, 1, 1, U, dokmag: 93201);
            Db.Doc(93207, 'G', Day, 932, sposob: 931); Db.Receivable(93207, "T");
            Db.Line(93209, 93207, 93011, 1, 1, U, dokmag: 93201);
        }

        /// <summary>
        /// Sorted ids make the assertions independent of row order.
        /// </summary>
        static int[] Ids(ITurnoverCalculationRow[] rows) => rows.Select(r => r.Input.EntryId).OrderBy(x => x).ToArray();

        /// <summary>
        /// All flags default to on; korekty, wzP and wzN switch corrections and assigned and
        /// unassigned delivery notes.
        /// </summary>
        static SelroTro.MotoDB.GeneratorObrotow.Models.TurnoverGeneratorParams Summary(Tryb tryb, bool korekty = true, bool wzP = true, bool wzN = true)
        {
            using (var c = new SVDBManager().GetConnectionPostG())
                return new UserTurnoverReportRepository(new UserTurnoverReportRepositoryQueryParams { FiliaId = 931, UserId = U, Korekty = korekty, WzPrzypisane = wzP, WzNieprzypisane = wzN, Tryb = tryb }, c)
                    .GetTurnoverGeneratorParams(Day.Date, Day.Date);
        }

        [Fact]
        public void Summary_SettlementMode_CollectsTheSellersLines()
        {
            Prepare();
            var p = Summary(Tryb.Rozliczeniowy);
            Assert.Equal(new[] { 93201, 93207 }, Ids(p.EntriesFromInvoices));
            Assert.Equal(new[] { 93204 }, Ids(p.EntriesFromInvoicesCorrections));
            Assert.Equal(new[] { 93203, 93208 }, Ids(p.EntriesFromReceipts));
            Assert.Equal(new[] { 93205 }, Ids(p.EntriesFromReceiptsCorrections));
            var cancel = p.EntriesFromCancelledDocuments.Single();
            Assert.Equal(93206, cancel.Input.EntryId);
            Assert.Equal(DocumentType.SalesReceipt, cancel.Input.CancelledDocumentType);
            var inv = p.EntriesFromInvoices.Single(r => r.Input.EntryId == 93201).Input;
            Assert.Equal(3m, inv.LitersCapacity);
            Assert.Equal(23m, inv.VatRatePercent);
            Assert.Equal(93201, p.EntriesFromInvoicesCorrections[0].Input.CorrectedEntryId);
        }

        [Fact]
        public void Summary_Flags_CorrectionsAndDeliveryNotesCanBeLeftOut()
        {
            Prepare();
            // With all three flags off every list is empty; every sales line here is tied to
            // warehouse document 93201 or 93202, and corrections and the cancellation go with
            // korekty.
            var p = Summary(Tryb.Rozliczeniowy, korekty: false, wzP: false, wzN: false);
            Assert.Empty(p.EntriesFromInvoices);
            Assert.Empty(p.EntriesFromReceipts);
            Assert.Empty(p.EntriesFromInvoicesCorrections);
            Assert.Empty(p.EntriesFromReceiptsCorrections);
            Assert.Empty(p.EntriesFromCancelledDocuments);
            // Turning off only wzP still keeps 93207, whose warehouse document has no sales
            // document, so it falls under the unassigned flag.
            Assert.Equal(new[] { 93207 }, Ids(Summary(Tryb.Rozliczeniowy, wzP: false).EntriesFromInvoices));
        }

        [Fact]
        public void Summary_PaymentMode_OnlySettledTransferDocuments()
        {
            Prepare();
            Db.Exec("update wierzytelnosc set splacona = 'N' where doksp_id = 93201");
            var p = Summary(Tryb.Rozliczeniowo_Platnosciowy);
            Assert.Empty(p.EntriesFromInvoices);
            Assert.Equal(new[] { 93203 }, Ids(p.EntriesFromReceipts));
            Assert.Equal(new[] { 93204 }, Ids(p.EntriesFromInvoicesCorrections));
            // a receipt correction counts for the seller of the corrected line, as an invoice correction does
            Assert.Equal(new[] { 93205 }, Ids(p.EntriesFromReceiptsCorrections));
            Assert.Equal(new[] { 93206 }, Ids(p.EntriesFromCancelledDocuments));
        }

        /// <summary>
        /// Corrections are always on here; receipt queries pass -1 as branch to reach the
        /// branch-932 receipt.
        /// </summary>
        static UserTurnoverReportDetailsRepositoryParams Details(Tryb mode, int filia = 931, bool wzP = true, bool wzN = true) =>
            new UserTurnoverReportDetailsRepositoryParams { Prefiks = "R3U", UserId = U, FiliaId = filia, DataOd = Day.Date, DataDo = Day.Date, Mode = mode, IncludeCorrections = true, IncludeAssignedDeliveryNotes = wzP, IncludeUnassignedDeliveryNotes = wzN };

        [Fact]
        public void Details_ExpedientMode_GivesDocumentNumbersAndIssuers()
        {
            Prepare();
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                var repo = new UserTurnoverReportDetailsRepository(c);
                var inv = repo.GetInvoices(Details(Tryb.Ekspedient));
                Assert.Equal(new[] { 93201, 93207 }, inv.Select(r => r.Input.EntryId).OrderBy(x => x));
                var first = inv.Single(r => r.Input.EntryId == 93201);
                Assert.Equal("R3/93201", first.NumerDokumentu);
                Assert.Equal("I93011", first.Indeks);
                Assert.Equal(new DateTime(2031, 1, 15, 10, 20, 0), first.DataModyfikacji);
                // For the delivery-note line without a sales document, the warehouse document
                // number WZ/2 is shown instead.
                Assert.Equal("WZ/2", inv.Single(r => r.Input.EntryId == 93207).NumerDokumentu);
                var corr = repo.GetInvoicesCorrections(Details(Tryb.Ekspedient)).Single();
                Assert.Equal(93204, corr.Input.EntryId);
                // Wystawil names the correction's issuer, O, not the seller of the corrected line.
                Assert.Equal("Inny R3", corr.Wystawil);
                Assert.Equal(93205, repo.GetReceiptsCorrections(Details(Tryb.Ekspedient)).Single().Input.EntryId);
                Assert.Equal(new[] { 93203, 93208, 93209 }, repo.GetReceipts(Details(Tryb.Ekspedient, -1)).Select(r => r.Input.EntryId).OrderBy(x => x));
                Assert.Equal(93206, repo.GetCancelledDocuments(Details(Tryb.Ekspedient)).Single().Input.EntryId);
                // With both delivery-note flags off no invoice lines remain, as in the summary.
                Assert.Empty(repo.GetInvoices(Details(Tryb.Ekspedient, wzP: false, wzN: false)));
            }
        }

        [Fact]
        public void Details_TechnicalMode_SettledTransferDocumentsAcrossBranches()
        {
            Prepare();
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                var repo = new UserTurnoverReportDetailsRepository(c);
                Assert.Equal(new[] { 93201 }, repo.GetInvoices(Details(Tryb.Techniczny)).Select(r => r.Input.EntryId));
                Assert.Equal(new[] { 93203, 93209 }, repo.GetReceipts(Details(Tryb.Techniczny, -1)).Select(r => r.Input.EntryId).OrderBy(x => x));
                Assert.Equal(93206, repo.GetCancelledDocuments(Details(Tryb.Techniczny)).Single().Input.EntryId);
            }
        }
    }
}
