/*
 * Checks TurnoversRepository.QueryEntriesForTurnoverGenerator, which reads sales-document lines
 * for a period and splits them into invoice, receipt, invoice-correction, receipt-correction and
 * cancellation lists with document, contractor, agent and supplier details. Prepare builds one
 * small ledger on a single day: a goods receipt feeding an invoice line, a receipt linked to that
 * invoice, an invoice correction, a cancellation, and one invoice in another branch. Query asks
 * for that single day with defaults of prefix R3D, branch 931, contractor 93301 and int.MinValue
 * for seller; with that default the same two invoice lines come back as for seller 93301.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Reports.SalesDocuments;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.DataTypes;
using Xunit;

namespace MotoDB.Tests.Reports
{
    // Sales-document lines for the turnover report; documents/lines 93301-93309, contractors 93301-93302, users 93301-93302, prefix R3D.
    public class SalesDocumentsTests
    {
        /// <summary>
        /// Has a time of day: the query period uses only Day.Date, while TransactionDate is
        /// expected to keep the full timestamp.
        /// </summary>
        static readonly DateTime Day = new DateTime(2031, 2, 3, 11, 0, 0);

        static void Prepare()
        {
            Db.Dictionaries();
            Db.Exec("delete from uzytkownik where uzyt_id in (93301, 93302); insert into uzytkownik (uzyt_id, nazwisko_imie, skrot) values (93301, 'Wystawca R3', 'WR3'), (93302, 'Opiekun R3', 'OPR3')");
            Db.Exec("delete from kontrahent where kontr_id in (93301, 93302); insert into kontrahent (kontr_id, skrot, nip, nr_obslugi) values (93301, 'R3K', '5550001', 93302), (93302, 'R3DOST', null, null)");
            Db.Article(93021, "R3D"); Db.Article(93022, "R3D", rodzaj: 'Z');
            // goods receipt 93301 from supplier 93302 feeds invoice line 93302
            Db.Exec("delete from dokument_mag where dokmag_id = 93301; insert into dokument_mag (dokmag_id, rodzaj, numer, nr_fakt_dostawcy, kontr_id, kurs) values (93301, 'P', 'PZ/93301', 'FD/1', 93302, 1)");
            Db.Line(93301, null, 93021, 10, 3, 93301, dokmag: 93301);
            Db.Exec("delete from pozycja_zrodlo where poz_id between 93301 and 93309; insert into pozycja_zrodlo (poz_id, pz_id, ilosc) values (93302, 93301, 5)");
            Db.Doc(93301, 'F', Day, kontr: 93301, uzyt: 93301);
            Db.Line(93302, 93301, 93021, 5, 10, 93301);
            Db.Line(93303, 93301, 93022, 1, 50, 93301);
            // The receipt is tied to invoice 93301, which the test expects back as its
            // SalesDocumentSourceNumber R3/93301.
            Db.Doc(93302, 'G', Day, kontr: 93301, uzyt: 93301, powiazany: 93301);
            Db.Line(93304, 93302, 93021, 1, 12, 93301);
            Db.Doc(93303, 'K', Day, kontr: 93301, uzyt: 93301);
            Db.Line(93305, 93303, 93021, 4, 10, 93301, "K", koryg: 93302, iloscPrzed: 5, cenaPrzed: 10);
            Db.Doc(93304, 'J', Day, kontr: 93301, uzyt: 93301);
            // The J document's line is expected as the only cancellation, with SalesReceipt as its
            // cancelled document type.
            Db.Line(93306, 93304, 93021, 0, 12, 93301, "K", koryg: 93304, iloscPrzed: 1, cenaPrzed: 12);
            // another branch
            Db.Doc(93305, 'F', Day, 932, kontr: 93301, uzyt: 93301);
            Db.Line(93307, 93305, 93021, 1, 1, 93301);
        }

        /// <summary>
        /// A null branches argument falls back to branch 931 only, through the ?? below.
        /// </summary>
        static SelroTro.MotoDB.GeneratorObrotow.Models.TurnoverGeneratorParams Query(string prefix = "R3D", int[] branches = null, int seller = int.MinValue, int contractor = 93301)
        {
            using (var c = new SVDBManager().GetConnectionPostG())
                return new TurnoversRepository(c).QueryEntriesForTurnoverGenerator(new QueryEntriesForTurnoverGeneratorParams(new DatePeriod(Day.Date, Day.Date), contractor, prefix, branches ?? new[] { 931 }, seller));
        }

        [Fact]
        public void QueryEntries_GivesEachKindWithDocumentContractorAndSupplierDetails()
        {
            Prepare();
            var p = Query();
            var inv = p.EntriesFromInvoices.Cast<TurnoversCalculationRow>().OrderBy(r => r.Input.EntryId).ToArray();
            Assert.Equal(new[] { 93302, 93303 }, inv.Select(r => r.Input.EntryId));
            Assert.Equal("R3/93301", inv[0].SalesDocumentNumber);
            Assert.Equal("R3K", inv[0].ContractorAbbreviation);
            Assert.Equal("OPR3", inv[0].ServiceAgentAbbreviation);
            Assert.Equal("Opiekun R3", inv[0].ServiceAgentFullName);
            Assert.Equal("Wystawca R3", inv[0].SellerFullName);
            Assert.Equal("R3W", inv[0].CurrencySymbol);
            Assert.Equal(DocumentType.SalesInvoice, inv[0].SalesDocumentType);
            Assert.Equal(("FD/1", "PZ/93301", "R3DOST"), (inv[0].SupplierInvoiceNumber, inv[0].GoodsReceiptNumber, inv[0].SupplierAbbreviation));
            Assert.Equal(5m, inv[0].Input.Quantity);
            Assert.Equal(Day, inv[0].TransactionDate);
            var rec = (TurnoversCalculationRow)p.EntriesFromReceipts.Single();
            Assert.Equal(93304, rec.Input.EntryId);
            Assert.Equal("R3/93301", rec.SalesDocumentSourceNumber);
            Assert.Equal(93305, p.EntriesFromInvoicesCorrections.Single().Input.EntryId);
            Assert.Empty(p.EntriesFromReceiptsCorrections);
            var cancel = p.EntriesFromCancelledDocuments.Single();
            Assert.Equal((93306, DocumentType.SalesReceipt), (cancel.Input.EntryId, cancel.Input.CancelledDocumentType));
        }

        [Fact]
        public void QueryEntries_FiltersBySellerPrefixBranchAndContractor()
        {
            Prepare();
            // Seller 93302 has no sales lines, so nothing comes back, while 93301 gets both
            // invoice lines.
            Assert.Empty(Query(seller: 93302).EntriesFromInvoices);
            Assert.Equal(2, Query(seller: 93301).EntriesFromInvoices.Length);
            Assert.Empty(Query(prefix: "R3X").EntriesFromInvoices);
            // An empty prefix with both branches yields three invoice lines: 93302 and 93303 from
            // branch 931 plus 93307 from branch 932.
            Assert.Equal(3, Query(prefix: "", branches: new[] { 931, 932 }).EntriesFromInvoices.Length);
            // 93302 is only the supplier, not the buyer on the receipt, so no receipt lines match
            // it.
            Assert.Empty(Query(contractor: 93302).EntriesFromReceipts);
        }
    }
}
