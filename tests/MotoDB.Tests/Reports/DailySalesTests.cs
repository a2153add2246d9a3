/*
 * Builds one sales day for branch 934 through the reports Db helpers and checks how
 * DailyTurnoverReportRepository sorts its lines. Invoice lines land in one group, the receipt line
 * in another, the invoice correction in a third and a cancellation line in the cancelled group.
 * Noise documents from another day, another branch and a cancelled invoice are also written. The
 * class is partial: the worth test elsewhere shares Prepare and Day.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.Reports.DailyTurnovers;
using SelroTro.Ogolne.Consts;
using Xunit;

namespace MotoDB.Tests.Reports
{
    // Daily sales of branch 934 on 2031-04-20; articles 93051-93053, documents/lines 93601-93612.
    public partial class DailySalesTests
    {
        /// <summary>
        /// Has a time of day; the repository is given Day.Date.
        /// </summary>
        static readonly DateTime Day = new DateTime(2031, 4, 20, 12, 30, 0);

        /// <summary>
        /// Dictionaries runs first, because every article, document and line refers to VAT rate and
        /// currency 93.
        /// </summary>
        static void Prepare()
        {
            Db.Dictionaries();
            // Three articles of kinds 'T', 'R' and 'Z', each with stock 100 and average purchase
            // price 6.
            Db.Article(93051, "R3T", 934, 100, sredniaCena: 6);
            Db.Article(93052, "R3T", 934, 100, 'R', sredniaCena: 6);
            Db.Article(93053, "R3T", 934, 100, 'Z', sredniaCena: 6);
            Db.Doc(93601, 'F', Day, 934, netto: 50, vat: 11.5m);
            Db.Line(93601, 93601, 93051, 2, 10, 1, srednia: 6, nrMag: 934);
            Db.Line(93602, 93601, 93052, 1, 10, 1, srednia: 6, nrMag: 934);
            Db.Line(93603, 93601, 93053, 1, 20, 1, srednia: 6, nrMag: 934);
            Db.Doc(93602, 'G', Day, 934, kurs: 2, netto: 10, vat: 2.3m);
            Db.Line(93604, 93602, 93051, 1, 10, 1, srednia: 6, nrMag: 934);
            Db.Doc(93603, 'K', Day, 934, netto: -10, vat: -2.3m);
            Db.Line(93605, 93603, 93051, 1, 10, 1, "K", koryg: 93601, iloscPrzed: 2, cenaPrzed: 10, srednia: 6, nrMag: 934);
            // Kind T has no lines, so it adds no entry.
            Db.Doc(93604, 'T', Day, 934, netto: 0, vat: 0);
            Db.Doc(93605, 'J', Day, 934, netto: -10, vat: -2.3m);
            Db.Line(93606, 93605, 93052, 0, 10, 1, "K", koryg: 93602, iloscPrzed: 1, cenaPrzed: 10, srednia: 6, nrMag: 934);
            // a cancelled invoice, an invoice of another day and one of another branch: left out of the worth
            Db.Doc(93606, 'F', Day, 934, netto: 1000, vat: 230, znacznik: (int)SalesDocType.CANCELLED_DOCUMENT);
            Db.Doc(93607, 'F', Day.AddDays(1), 934, netto: 1000, vat: 230);
            Db.Doc(93608, 'F', Day, 935, netto: 1000, vat: 230);
            // This line is in warehouse 934 but on a branch 935 document, so it is not among the
            // invoice entries.
            Db.Line(93607, 93608, 93051, 5, 10, 1, srednia: 6, nrMag: 934);
        }

        /// <summary>
        /// Sorted ids make the comparisons independent of the order the repository returns.
        /// </summary>
        static int[] Ids(ITurnoverCalculationRow[] rows) => rows.Select(r => r.Input.EntryId).OrderBy(x => x).ToArray();

        [Fact]
        public void Repository_ReadsTheBranchDayLinesOfEachKind()
        {
            Prepare();
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                // The repository uses the connection opened by the using block.
                var p = new DailyTurnoverReportRepository(new DailyTurnoversReportRepositoryQueryParams { BranchId = 934 }, c).GetTurnoverGeneratorParams(Day.Date);
                Assert.Equal(new[] { 93601, 93602, 93603 }, Ids(p.EntriesFromInvoices));
                Assert.Equal(new[] { 93604 }, Ids(p.EntriesFromReceipts));
                Assert.Equal(2m, p.EntriesFromReceipts[0].Input.ExchangeRate);
                Assert.Equal(new[] { 93605 }, Ids(p.EntriesFromInvoicesCorrections));
                Assert.Empty(p.EntriesFromReceiptsCorrections);
                Assert.Equal((93606, DocumentType.SalesInvoice, ArticleKind.SelroTro), (p.EntriesFromCancelledDocuments.Single().Input.EntryId,
                    p.EntriesFromCancelledDocuments.Single().Input.CancelledDocumentType, p.EntriesFromCancelledDocuments.Single().Input.ArticleKind));
            }
        }
    }
}
