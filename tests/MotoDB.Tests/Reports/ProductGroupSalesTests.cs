/*
 * Tests the repository that feeds the product-group sales report from R3P articles sold on one
 * day, and the contractor repository's fiks map. Prepare seeds a user, two contractors and four
 * documents of kinds F, G, K and J. Constraints builds the default filter, Query runs it on a
 * fresh PostgreSQL connection, and Ids reduces each bucket of rows to sorted entry ids. The tests
 * then switch single constraints and check which lines move between the invoice, receipt,
 * correction and cancelled-document buckets.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.Reports.ProductGroupSales;
using SelroTro.MotoDB.Reports.ProductGroupSales.Models;
using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums;
using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Params;
using SelroTro.Ogolne.Consts;
using Xunit;

namespace MotoDB.Tests.Reports
{
    // Product-group sales; contractors/users 93401-93402, articles 93031-93033 (prefix R3P) and 93034 (O'B), documents/lines 93401-93409.
    public partial class ProductGroupSalesTests
    {
        /// <summary>
        /// The time of day does not matter: Constraints passes Day.Date as both bounds, so the
        /// window is that single day.
        /// </summary>
        static readonly DateTime Day = new DateTime(2031, 3, 10, 8, 0, 0);

        static void Prepare()
        {
            Db.Dictionaries();
            // User 93401 is the service agent of contractor 93401 through nr_obslugi. Its name
            // comes back as ServiceAgentAbbreviation and is used by the ServiceAgentId filter.
            Db.Exec("delete from uzytkownik where uzyt_id = 93401; insert into uzytkownik (uzyt_id, nazwisko_imie) values (93401, 'Opiekun P3')");
            // Both contractors share fiks 93401. 93401 is of kind 'K', profiauto 'T' and the main
            // branch. 93402 is of kind 'U', and the tests expect it to match
            // ContractorType.Unijny; it has profiauto 'N' and is dropped under
            // ContractorKind.Member.
            Db.Exec("delete from kontrahent where kontr_id in (93401, 93402); insert into kontrahent (kontr_id, skrot, fiks, nip, rodzaj_kraj, profiauto, nr_obslugi, aktywny, filia_glowna) values " +
                    "(93401, 'R3PA', '93401', '111', 'K', 'T', 93401, 'T', 'T'), (93402, 'R3PB', '93401', '222', 'U', 'N', null, 'T', 'N')");
            Db.Article(93031, "R3P", sredniaCena: 6); Db.Article(93032, "R3P", rodzaj: 'U'); Db.Article(93033, "R3P", rodzaj: 'K');
            Db.Doc(93401, 'F', Day, kontr: 93401);
            Db.Line(93401, 93401, 93031, 2, 10, 93401, srednia: 6);
            Db.Line(93402, 93401, 93032, 1, 5, 93401);
            Db.Line(93403, 93401, 93033, 1, 7, 93401);
            Db.Line(93404, 93401, 93031, 1, 3, 93401, srednia: 6, znacznik: 512);
            Db.Doc(93402, 'G', Day, kontr: 93402);
            Db.Line(93405, 93402, 93031, 1, 20, 93401, srednia: 6);
            Db.Doc(93403, 'K', Day, kontr: 93401);
            Db.Line(93406, 93403, 93031, 1, 10, 93401, "K", koryg: 93401, iloscPrzed: 2, cenaPrzed: 10, srednia: 6);
            Db.Doc(93404, 'J', Day, kontr: 93402);
            Db.Line(93407, 93404, 93031, 0, 20, 93401, "K", koryg: 93405, iloscPrzed: 1, cenaPrzed: 20, srednia: 6);
        }

        /// <summary>
        /// Prefixes is a comma-separated list of quoted values. Lower-case 'r3p' is expected to
        /// match articles with prefix R3P.
        /// </summary>
        static ProductGroupsSalesReportRepositoryQueryConstraints Constraints(ProductGroupsSalesReportDocumentsTypeConstraint docs = ProductGroupsSalesReportDocumentsTypeConstraint.Both,
            ProductGroupsSalesReportGrouping grouping = ProductGroupsSalesReportGrouping.ByContractor) =>
            new ProductGroupsSalesReportRepositoryQueryConstraints { FromDate = Day.Date, ToDate = Day.Date, BranchesIds = new[] { 931 }, Prefixes = "'r3p'", GroupingType = grouping, DocumentsTypeConstraint = docs, ContractorKind = ContractorKind.All };

        /// <summary>
        /// The connection is disposed right after the single GetTurnoverGeneratorParams call, which
        /// returns all buckets at once.
        /// </summary>
        static TurnoverGeneratorParams Query(ProductGroupsSalesReportRepositoryQueryConstraints q)
        {
            using (var c = new SVDBManager().GetConnectionPostG())
                return new ProductGroupsSalesReportRepository(new ProductGroupsSalesReportRepositoryQueryPartsFormatter(), c).GetTurnoverGeneratorParams(q);
        }

        /// <summary>
        /// Sorting makes the comparisons independent of the order in which the repository returns
        /// rows.
        /// </summary>
        static int[] Ids(ITurnoverCalculationRow[] rows) => rows.Select(r => r.Input.EntryId).OrderBy(x => x).ToArray();

        [Fact]
        public void Repository_ReadsEachDocumentKindForTheGroups()
        {
            Prepare();
            var p = Query(Constraints());
            Assert.Equal(new[] { 93401 }, Ids(p.EntriesFromInvoices));
            Assert.Equal(new[] { 93405 }, Ids(p.EntriesFromReceipts));
            Assert.Equal(new[] { 93406 }, Ids(p.EntriesFromInvoicesCorrections));
            Assert.Empty(p.EntriesFromReceiptsCorrections);
            Assert.Equal((93407, DocumentType.SalesReceipt), (p.EntriesFromCancelledDocuments.Single().Input.EntryId, p.EntriesFromCancelledDocuments.Single().Input.CancelledDocumentType));
            var row = (ProductGroupsSalesReportTurnoverCalculationRow)p.EntriesFromInvoices[0];
            // An invoice row also carries the contractor's abbreviation, fiks and NIP, and its
            // agent's name, joined in by the repository.
            Assert.Equal((93401, "R3PA", "93401", "111", "Opiekun P3", "I93031"), (row.ContractorId, row.ContractorAbbreviation, row.FiksNumber, row.ContractorVatNumber, row.ServiceAgentAbbreviation, row.RelatedArticleIndex));
        }

        [Fact]
        public void Repository_ConstraintsNarrowTheLines()
        {
            Prepare();
            var q = Constraints(); q.IncludeServices = q.IncludeRegenerationArticles = q.IncludeDiscounts = true;
            Assert.Equal(new[] { 93401, 93402, 93403, 93404 }, Ids(Query(q).EntriesFromInvoices));
            q = Constraints(); q.ContractorTypes = new[] { ContractorType.Unijny };
            Assert.Empty(Query(q).EntriesFromInvoices);
            Assert.Equal(new[] { 93405 }, Ids(Query(q).EntriesFromReceipts));
            q = Constraints(); q.ContractorKind = ContractorKind.Member;
            Assert.Empty(Query(q).EntriesFromReceipts);
            // Only contractor 93401 has agent 93401, so the cancelled document of contractor 93402
            // drops out.
            q = Constraints(); q.ServiceAgentId = 93401;
            var p = Query(q);
            Assert.Equal(new[] { 93401 }, Ids(p.EntriesFromInvoices));
            Assert.Empty(p.EntriesFromCancelledDocuments);
            // InvoicesOnly empties the receipt bucket but keeps invoice corrections.
            p = Query(Constraints(ProductGroupsSalesReportDocumentsTypeConstraint.InvoicesOnly));
            Assert.Empty(p.EntriesFromReceipts);
            Assert.Equal(new[] { 93406 }, Ids(p.EntriesFromInvoicesCorrections));
            // The Unknown document-type constraint is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Query(Constraints(ProductGroupsSalesReportDocumentsTypeConstraint.Unknown)));
        }

        [Fact]
        public void Repository_PrefixWithAQuoteIsMatchedAsAValue()
        {
            Prepare();
            Db.Article(93034, "O'B");
            Db.Line(93408, 93401, 93034, 1, 4, 93401);
            var q = Constraints(); q.Prefixes = "'r3p', 'o'b'";
            Assert.Equal(new[] { 93401, 93408 }, Ids(Query(q).EntriesFromInvoices));
        }

        [Fact]
        public void ContractorRepository_FiksMapsToTheMainBranchAbbreviation()
        {
            Prepare();
            // Of the two contractors with fiks 93401, the map gives R3PA, the one flagged
            // filia_glowna 'T' with the lower id.
            using (var c = new SVDBManager().GetConnectionPostG())
                Assert.Equal("R3PA", new ContractorRepository(c).ZwrocUnikalneFiksSkrotWgNajstarszego()["93401"]);
        }
    }
}
