/*
 * Documents builds the shared fixture for branch and contractor 98006 on 2031-06-02, which
 * ListingReportsTests also uses. It holds receipt PZ98061, invoice 98061 with goods, service and
 * core lines, and document 98062 of kind 'G'. The goods line draws 2 units from the receipt
 * through pozycja_zrodlo, giving an exact cost of 2 x 6 = 12, while the core carries only a
 * purchase price of 4. The tests read this data through the whole-period summary, the document
 * value report and the sales, product group and daily reports.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Period reports of SVRaport over documents of branch 98006.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Branch and contractor share the id 98006.
        /// </summary>
        internal const int F = 98006, K = 98006;
        internal static readonly DateTime Day = new DateTime(2031, 6, 2);

        /// <summary>Invoice to an EU contractor: goods 2 x 10 (sourced from a receipt at 6), a service 100, a core 10 (average 4); a receipt 1 x 10.</summary>
        internal static void Documents()
        {
            Vat();
            // Country kind 'U' is what puts this contractor's invoice on the outside-the-country
            // line of the summary.
            Contractor(K, "T98S", kraj: 'U');
            Article(98061, "RA9"); Article(98062, "RA9", 'U'); Article(98063, "RA9", 'K');
            // Each article gets a fresh magazyn row in warehouse 1 with no stock level.
            Exec("delete from magazyn where art_id in (98061,98062,98063); insert into magazyn(art_id,nr_magazynu) values (98061,1),(98062,1),(98063,1)");
            Exec(@"delete from pozycja_zrodlo where poz_id = 98061; delete from pozycja where dokmag_id = 98061; delete from dokument_mag where dokmag_id = 98061;
                   insert into dokument_mag(dokmag_id,rodzaj,status,filia_id,kurs,data_wystawienia,numer,netto) values (98061,'P','W',:F,1,:Day,'PZ98061',30);
                   insert into pozycja(poz_id,dokmag_id,art_id,ilosc,ilosc_na_stanie,cena,status,nr_magazynu_poz) values (98060,98061,98061,5,3,6,'O',1);
                   insert into pozycja_zrodlo(poz_id,pz_id,ilosc) values (98061,98060,2)", new { F, Day });
            SaleDoc(98061, 'F', K, Day, F);
            // Net 130 = 2 x 10 + 100 + 10, and VAT 29.9 is 23% of it.
            Exec("update dokument_sp set netto=130, vat=29.9 where doksp_id=98061");
            Line(98061, 98061, 98061, 2, 10, zakup: 6);
            Line(98062, 98061, 98062, 1, 100);
            Line(98063, 98061, 98063, 1, 10, zakup: 4);
            SaleDoc(98062, 'G', null, Day, F, przelicz: 'G');
            Line(98064, 98062, 98061, 1, 10, zakup: 6);
        }

        [Fact]
        public void WholePeriodSummaryPutsEachDocumentKindOnItsLine()
        {
            Documents();
            var sv = new SVRaport();
            // Summary lines sit at fixed indexes. In element 6, quantity 4 = 2 + 1 + 1, and cost
            // 116 = 12 sourced + 100 for the service at its net + 4 for the core.
            var r = sv.RaportCalosciowy(Day, Day, F, 0, false);
            Assert.Equal(new[] { 30m, 5m }, new[] { D(r[0].Split('|')[1]), D(r[0].Split('|')[0]) });  // receipt document P
            Assert.Equal(new[] { 4m, 130m, 159.9m, 116m, 0m }, Nums(r[6], 0));                     // invoices: goods cost sourced, service costs its net
            Assert.Equal(new[] { 1m, 100m, 123m, 100m }, Nums(r[7], 0));                            // of which services
            Assert.Equal(new[] { 1m, 10m, 12.3m }, Nums(r[8], 0));                                  // of which cores
            Assert.Equal(new[] { 4m, 130m, 159.9m, 116m }, Nums(r[9], 0));                          // of which to contractors outside the country
            Assert.Equal(new[] { 1m, 10m, 12.3m }, Nums(r[14], 0).Take(3));                         // receipts
            Assert.Equal("1|U", r[28]);                                                              // invoices by country kind
            // With the last flag true the service cost drops out, leaving 12 + 4 = 16.
            Assert.Equal(16m, Nums(sv.RaportCalosciowy(Day, Day, F, 0, true)[6], 0)[3]);           // margin on services: they cost nothing
            // For a branch with no documents, the country-kind line is empty.
            Assert.Equal("", sv.RaportCalosciowy(Day, Day, F + 1, 0, false)[28]);
        }

        [Fact]
        public void DocumentValueReportFillsCostOfSalesPerDocumentKind()
        {
            Documents();
            // Adds an inventory shortage document 'Y' for contractor K: one unit of 98061 at 6,
            // with average purchase price 5, sourced from the same receipt line.
            Exec(@"delete from pozycja_zrodlo where poz_id = 98065; delete from pozycja where dokmag_id = 98062; delete from dokument_mag where dokmag_id = 98062;
                   insert into dokument_mag(dokmag_id,rodzaj,status,filia_id,kurs,data_wystawienia,numer,netto,kontr_id) values (98062,'Y','W',:F,1,:Day,'BR98062',6,:K);
                   insert into pozycja(poz_id,dokmag_id,art_id,ilosc,cena,status,nr_magazynu_poz,srednia_cena_zakupu) values (98065,98062,98061,1,6,'O',1,5);
                   insert into pozycja_zrodlo(poz_id,pz_id,ilosc) values (98065,98060,1)", new { F, Day, K });
            var gen = new SVRaport().GeneratorRaportuWartosciDokumentow;
            // Results come as one table per document kind, looked up by name; the invoice table
            // name ends in " :" and must match exactly.
            var ds = gen.RaportWartosciDokumentow(Day, Day, new[] { 'F', 'P', 'Y' }, new[] { F }, 0, new string[0]);
            var fv = ds.Tables["Faktury :"].Rows.Cast<DataRow>().Single();
            Assert.Equal("DOC98061", fv["numer"]);
            Assert.Equal(12m, fv["koszt_sp"]);                                       // exact: source receipt price x quantity
            Assert.Equal("PZ98061", ds.Tables["Przyjęcia towaru"].Rows[0]["numer"]);
            // The shortage cost is its one sourced unit: 1 x 6.
            Assert.Equal(6m, ds.Tables["Braki remanentowe"].Rows[0]["koszt_sp"]);
            // Contractor K + 1 has no invoices, so the table is empty.
            Assert.Empty(gen.RaportWartosciDokumentow(Day, Day, new[] { 'F' }, new[] { F }, K + 1, new string[0]).Tables["Faktury :"].Rows.Cast<DataRow>());

            // Documents before the switch to exact costs take the average purchase price.
            var was = SelroTro.Ogolne.CLOgolne.DataNowePrzeliczeniaPz;
            // DataNowePrzeliczeniaPz is static and shared, so finally restores the old value even
            // when an assertion fails.
            SelroTro.Ogolne.CLOgolne.DataNowePrzeliczeniaPz = Day.AddDays(1);
            try
            {
                // No branch list is passed here; the report is filtered by contractor K instead.
                ds = gen.RaportWartosciDokumentow(Day, Day, new[] { 'F', 'Y' }, null, K, new string[0]);
                Assert.Equal(16m, ds.Tables["Faktury :"].Rows[0]["koszt_sp"]);       // 2 x 6 + 1 x 4
                // The shortage now takes its average purchase price 5 instead of the sourced 6.
                Assert.Equal(5m, ds.Tables["Braki remanentowe"].Rows[0]["koszt_sp"]);
            }
            finally { SelroTro.Ogolne.CLOgolne.DataNowePrzeliczeniaPz = was; }
        }

        [Fact]
        public void ReportsComputedWithTheTurnoverEngine()
        {
            Documents();
            var sv = new SVRaport();
            // Returns tab-separated lines per document; commas are swapped for dots so the checks
            // do not depend on the decimal separator. The goods line has net 20, purchase 2 x 6 =
            // 12, margin 8 and 8 / 20 = 40 %; DOC98062 has margin 10 - 6 = 4, also 40 %.
            var lines = sv.RaportDokumentySprzedazy(Day, Day, 0, "RA9", new[] { F }, int.MinValue);
            // document, quantity, net, gross, margin, purchase, margin %
            Assert.Contains("DOC98061\t2.000\t20.00\t24.60\t8.00\t12.00\t40.0", lines.Select(l => l.Replace(',', '.')));
            Assert.Contains("DOC98062\t1.000\t10.00\t12.30\t4.00\t6.00\t40.0", lines.Select(l => l.Replace(',', '.')));
            // Filtered by contractor K, exactly one DOC98061 line starts with quantity 1 and net
            // 100.
            Assert.Single(sv.RaportDokumentySprzedazy(Day, Day, K, "RA9", new[] { F }, int.MinValue), l => l.StartsWith("DOC98061\t1.000\t100"));

            // Grouped by prefix over both document types; the prefix list is passed as a quoted
            // list.
            var groups = sv.ProductGroupsSalesReport(Day, Day, "'RA9'", new[] { F }, SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums.ProductGroupsSalesReportDocumentsTypeConstraint.Both,
                true, true, true, 0, false, SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums.ProductGroupsSalesReportGrouping.ByPrefix, new SelroTro.Ogolne.Consts.ContractorType[0], SelroTro.Ogolne.Consts.ContractorKind.All, false);
            // The core line ends with net 10, gross 12.30, margin 10 - 4 = 6 and quantity 1.
            Assert.Contains(groups, l => l.StartsWith("RA9|I98063|") && l.Replace(',', '.').EndsWith(";10.00|12.30|6.00|1.000"));

            var daily = sv.DailySalesWorthGenerator.ReturnDailyTurnover(Day, F);
            Assert.Equal(new[] { 5m, 18m }, new[] { daily[0], daily[3] });
        }
    }
}
