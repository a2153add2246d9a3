/*
 * Tests for the accounting exports and the B2B download services. Each test seeds its own
 * 9131xx–9137xx documents on top of the shared base data, then builds a repository over a fresh
 * connection or calls a service. It asserts on the rows that come back, filtered to those ids or
 * to branch 913 so that other data in the database is ignored. The download tests also read the
 * download-log tables, because a document marked there as taken is not offered again.
 */
using System;
using System.Linq;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Exports.Accounting.Jpk;
using SelroTro.MotoDB.Exports.Accounting.Jpk.JpkDepot;
using SelroTro.MotoDB.Exports.Accounting.Xpertis.Repositories;
using SelroTro.MotoDB.WSAPI.Services;
using Xunit;
using static MotoDB.Tests.AccountingSync.Db;

namespace MotoDB.Tests.AccountingSync
{
    // Xpertis and JPK exports and the B2B download API, on documents of 2003 in currency 913.
    public class ExportTests
    {
        /// <summary>
        /// D1 and D2 are one month apart, so the JPK tests at D2 do not pick up the Xpertis
        /// invoices issued at D1.
        /// </summary>
        static readonly DateTime D1 = new DateTime(2003, 1, 13), D2 = new DateTime(2003, 2, 13);

        /// <summary>
        /// Hands a newly opened connection straight to the repository constructor, so each test
        /// writes just the repository type.
        /// </summary>
        static T Repo<T>(Func<System.Data.IDbConnection, T> f) => f(SVDBManager.OpenConnection());

        [Fact]
        public void Xpertis_Invoices_HeaderWithGtuMppAndEarlierWzDate_CancelledLeftOut()
        {
            // Base runs first in every test, so the contractor, article, currency and branch that
            // the asserted names and amounts come from are in place.
            Base();
            SalesDoc(913101, "F", "FV 13/1", D1);
            SalesDoc(913102, "F", "FV 13/2", D1);
            // The J document is linked to FV 13/2 below. The single-row assert then expects only
            // FV 13/1 out of the three documents dated D1.
            SalesDoc(913103, "J", "J 13/1", D1);
            Exec(@"update dokument_sp set id_powiazanego = 913102 where doksp_id = 913103;
                   insert into gtu_dokument values (913101, 'F', 'GTU_07'), (913101, 'F', 'FP');
                   insert into dokument_mpp (dok_id, mpp) values (913101, 'T');
                   insert into dokument_mag (dokmag_id, rodzaj, status, numer, nr_dok_powiazanego, data_wystawienia) values (913101, 'W', 'W', 'WZ 13/1', 'FV 13/1', '2002-12-28')");
            var repo = Repo(c => new XpertisDtoRepository_v6(c));
            // The id range keeps out invoices of other data at D1. Assert.Single fails if the J
            // document or the invoice it points at is exported too.
            var h = Assert.Single(repo.QueryInvoices(D1), x => x.id >= 913000 && x.id < 914000);
            Assert.Equal(913101, h.id);
            // The transaction date is the issue date of the WZ whose related number is FV 13/1,
            // which is earlier than the invoice date D1, not D1 itself.
            Assert.Equal(new DateTime(2002, 12, 28), h.data_transakcji);
            Assert.Equal("GTU_07", h.GTU_Invoice);
            // Both codes are stored with kind 'F'. FP is expected as the invoice type and GTU_07
            // as the GTU code, so the two fields are told apart by the code value.
            Assert.Equal("FP", h.GTU_InvoiceType);
            Assert.Equal("GTU_07", h.GTU_InvoiceItems);
            Assert.Equal("T", h.MPP);
            Assert.Equal("PL13 0000", h.rachunek);
            Assert.Equal("91301", h.kontrahent_fiks);
            var e = Assert.Single(repo.QueryAggregatedInvoiceEntries(913101));
            Assert.Equal(29.10m, e.wartosc_netto);
            // 35.79 is 29.10 plus 23 percent VAT: 29.10 × 1.23 = 35.793, rounded to 35.79.
            Assert.Equal(35.79m, e.wartosc_brutto);
            Assert.Equal("X13", e.symbol_waluty);
        }

        [Fact]
        public void Xpertis_CorrectionsAndReceipts_DifferenceOfCorrectedLinesAndReceiptsPerPayment()
        {
            Base();
            SalesDoc(913111, "F", "FV 13/11", D1.AddDays(-5));
            SalesDoc(913112, "K", "KOR 13/1", D1);
            Exec("update dokument_sp set id_powiazanego = 913111 where doksp_id = 913112; update pozycja set status = 'K', ilosc = 1, cena_przed = 10, ilosc_przed = 3 where poz_id = 913112");
            SalesDoc(913113, "G", "PAR 13/1", D1, 91302);
            SalesDoc(913114, "G", "PAR 13/2", D1, 91301);
            var repo = Repo(c => new XpertisDtoRepository_v6(c));
            var k = Assert.Single(repo.QueryCorrectionInvoices(D1), x => x.id == 913112);
            Assert.Equal("FV 13/11", k.numer_dokumentu_korygowanego);
            var ke = Assert.Single(repo.QueryAggregatedCorrectionInvoiceEntries(913112));
            Assert.Equal(-19.40m, ke.wartosc_netto);
            SalesDoc(913122, "K", "KOR 13/2", D1);
            // A collective correction of kind 'S' groups a second correction of the same invoice.
            // Its header and entries are looked up by the zbiorcza_id, not by the document id.
            Exec(@"insert into korekta_zbiorcza (zbiorcza_id, numer, rodzaj_zb, data_wystawienia, netto, vat) values (913121, 'KZ 13/1', 'S', :d, -19.40, -4.46);
                   update dokument_sp set id_powiazanego = 913111, zbiorcza_id = 913121 where doksp_id = 913122; update pozycja set status = 'K', ilosc = 1, cena_przed = 10, ilosc_przed = 3 where poz_id = 913122", new { d = D1 });
            var kz = Assert.Single(repo.QueryCollectiveCorrectionInvoices(D1), x => x.id == 913121);
            Assert.Equal("FV 13/11", kz.numer_dokumentu_korygowanego);
            // The collective kind 'S' is expected to reach the export unchanged as czy_skonto.
            Assert.Equal("S", kz.czy_skonto);
            Assert.Equal(-19.40m, Assert.Single(repo.QueryAggregatedCollectiveCorrectionInvoiceEntries(913121)).wartosc_netto);
            // Receipts are matched by branch and sorted by number, so the assert does not depend
            // on the order the query returns them in.
            var r = repo.QueryAggregatedReceiptEntries(D1).Where(x => x.filia_id == 913).OrderBy(x => x.numer_faktury).ToArray();
            Assert.Equal(new[] { "PAR 13/1", "PAR 13/2" }, r.Select(x => x.numer_faktury));
            // Each receipt keeps its own 29.10 row rather than being merged into one sum.
            Assert.All(r, x => Assert.Equal(29.10m, x.wartosc_netto));
            Assert.Equal(2, repo.QueryReceipts(D1).Count(x => x.filia_id == 913));
        }

        [Fact]
        public void Xpertis_ReceiptHeaders_AreSummedPerCurrency()
        {
            Base();
            var d = D1.AddDays(3);
            SalesDoc(913131, "G", "PAR 13/31", d);
            SalesDoc(913132, "G", "PAR 13/32", d);
            // The delete runs before the insert so that a repeated run does not hit the key of
            // currency 9132 left by the last run.
            Exec(@"delete from s_waluta where nr_waluty = 9132; insert into s_waluta (nr_waluty, symbol, nazwa) values (9132, 'Y13', 'test 13b');
                   update dokument_sp set nr_waluty = 9132 where doksp_id = 913132");
            // The three older repository versions are checked through their common receipts
            // interface, and every one of them must give the same per-currency result.
            foreach (var repo in new SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories.IXpertisReceiptsDtoRepository[]
                { Repo(c => new XpertisDtoRepository(c)), Repo(c => new XpertisDtoRepository_v2(c)), Repo(c => new XpertisDtoRepository_v4(c)) })
            {
                var h = repo.QueryReceipts(d).Where(x => x.filia_id == 913).OrderBy(x => x.symbol_waluty).ToArray();
                // Two receipts in two currencies give two header rows, one per currency symbol,
                // each carrying a single receipt's 29.10.
                Assert.Equal(new[] { "X13", "Y13" }, h.Select(x => x.symbol_waluty));
                Assert.All(h, x => Assert.Equal(29.10m, x.wartosc_netto));
            }
        }

        [Fact]
        public void Xpertis_PurchasesAndCashReports()
        {
            Base();
            var d = D1.AddDays(1);
            // The purchase document carries net 30 and VAT 6.90, which is 23 percent of 30.
            Exec(@"insert into dokument_mag (dokmag_id, kontr_id, rodzaj, status, numer, data_wystawienia, nr_waluty, kurs, netto, vat, filia_id, nr_fakt_dostawcy)
                   values (913201, 913001, 'P', 'W', 'PZ 13/1', :d, 913, 1, 30, 6.90, 913, 'DOST/13')", new { d });
            // This invoice is tied to the purchase document through the last argument, so the
            // purchase has a sales document in the same date range.
            SalesDoc(913202, "F", "FV 13/21", d, 91301, 913201);
            Exec(@"insert into kasa_raport (rap_id, kasa_id, numer, data_otwarcia, data_zamkniecia) values (913301, 913, 'RK 13/1', :d, :d);
                   insert into kasa_dokument (dok_id, rap_id, numer, status_dok, kontr_id) values (913301, 913301, 'KP 13/1', 'W', null);
                   insert into kasa_pozycja (poz_id, dok_id, doksp_id, opis, wartosc, status_poz) values (913301, 913301, null, 'wplata', 50, 'W')", new { d });
            var repo = Repo(c => new XpertisDtoRepository_v6(c));
            var p = Assert.Single(repo.QueryPurchaseInvoices(d), x => x.id == 913201);
            Assert.Equal("DOST/13", p.nr_fakt_dostawcy);
            Assert.Equal("przelew 13", p.platnosc_nazwa);
            Assert.Equal(30.00m, Assert.Single(repo.QueryAggregatedPurchaseInvoiceEntries(913201)).wartosc_netto);
            // A Z-kind sales document is exported as a return to supplier; its entries are
            // expected to sum to the same 30.00 net.
            SalesDoc(913203, "Z", "ZW 13/1", d);
            Assert.Equal("ZW 13/1", Assert.Single(repo.QueryReturnToSupplierInvoices(d), x => x.id == 913203).numer);
            Assert.Equal(30.00m, Assert.Single(repo.QueryAggregatedReturnToSupplierInvoiceEntries(913203)).wartosc_netto);
            var rk = Assert.Single(repo.QueryCashRegistryReports(d), x => x.id == 913301);
            Assert.Equal(913, rk.filia_id);
            var item = Assert.Single(repo.QueryCashRegistryReportItems(913301));
            // A cash line whose document has no contractor is expected to carry the placeholder
            // code "00000".
            Assert.Equal("00000", item.kontrahent_fiks);
            Assert.Equal(913, item.filia_id);
            Assert.Equal(50m, item.wartosc);
        }

        [Fact]
        public void Jpk_InvoicesOrdersAndContractorHistory()
        {
            Base();
            SalesDoc(913401, "F", "FV 13/J1", D2);
            SalesDoc(913402, "F", "FV 13/J2", D2);
            // FV 13/J2 is given the cancelled-document marker, so the header and entry queries
            // below each expect only FV 13/J1.
            Exec(@"update dokument_sp set znacznik = :z where doksp_id = 913402;
                   insert into kontrahent_hist (kontr_id, data_do, f_nazwa, nip) values (913001, '2003-03-01', 'Stara nazwa 913', '913');
                   insert into dokument_mag (dokmag_id, kontr_id, rodzaj, status, numer, data_wystawienia, nr_waluty, netto, nr_fakt_dostawcy)
                   values (913501, 913001, 'P', 'W', 'PZ 13/J', :d, 913, 30, 'DOST/J')", new { z = (int)SalesDocType.CANCELLED_DOCUMENT, d = D2 });
            var repo = Repo(c => new JpkInvoiceRepository(c));
            // QueryActiveCurrencyIds lists the currencies that have documents in the range, and
            // the per-currency header and entry queries are then called with one of them.
            Assert.Contains(913, repo.QueryActiveCurrencyIds(D2, D2));
            var f = Assert.Single(repo.QueryInvoiceHeaders(D2, D2, 913));
            Assert.Equal("FV 13/J1", f.NumerFaktury);
            Assert.Equal(913001, f.Nabywca.KontrahentId);
            Assert.Equal("Kontrahent 913", f.Nabywca.Nazwa);
            var w = Assert.Single(repo.QueryInvoiceEntries(D2, D2, 913));
            Assert.Equal("Filtr 13", w.nazwa_towaru);
            Assert.Equal("szt13", w.miara);
            Assert.Equal("Stara nazwa 913", repo.QueryContractorHistoricalData(f).Nazwa);
            // The order repository reads the purchase document PZ 13/J. Its number field carries
            // the supplier invoice number 'DOST/J', not the PZ number.
            var o = Assert.Single(Repo(c => new JpkOrderRepository(c)).QueryOrderHeaders(D2, D2, 913));
            Assert.Equal("DOST/J", o.NumerFaktury);
            Assert.Equal("Lodz", o.Nabywca.Miejscowosc);
        }

        [Fact]
        public void JpkMag_GoodsIssueReceiptAndReleaseOfOneDepot()
        {
            Base();
            // An issue (W, issued) and a receipt (P, status 'Z') are both placed in depot 913 on
            // D2; the receipt carries a related invoice number.
            Exec(@"insert into dokument_mag (dokmag_id, kontr_id, rodzaj, status, numer, data_wystawienia, nr_magazynu, nr_dok_powiazanego, kurs, netto)
                   values (913601, 913001, 'W', 'W', 'WZ 13/M', :d, 913, null, 1, 29.10), (913602, 913001, 'P', 'Z', 'PZ 13/M', :d, 913, 'FV 13/M2', 1, 30)", new { d = D2 });
            // The sales document reuses the issue's id as its depot link, so the goods issue is
            // reported under the sales number WZ-S 13/M.
            SalesDoc(913601, "W", "WZ-S 13/M", D2, 91301, 913601);
            SalesDoc(913602, "F", "FV 13/M2", D2, 91301, 913602);
            var q = new ExportJpkMagQuery { DateFrom = D2, DateTo = D2, DepotId = 913 };
            var gi = new JpkDepotGoodsIssueRepository(SVDBManager.OpenConnection());
            Assert.Equal("WZ-S 13/M", Assert.Single(gi.QueryDocuments(q)).Number);
            Assert.Equal(3m, Assert.Single(gi.QueryDocumentEntries(q)).Quantity);
            // Declaring the variable as the interface makes the calls below go through that
            // interface's members.
            ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions.IJpkDepotGoodsReceiptRepository gr = new JpkDepotGoodsReceiptRepository(SVDBManager.OpenConnection());
            // A branch marked as headquarters is added only when none exists, so the receipt
            // queries below have one to read.
            Exec("delete from s_filia where filia_id = 913913; insert into s_filia (filia_id, num_id, nazwa, centrala) select 913913, 913, 'Centrala 913', 'T' where not exists (select 1 from s_filia where centrala = 'T')");
            // The receipt is expected with a null invoice number even though the depot row holds
            // 'FV 13/M2'.
            Assert.Contains(gr.QueryDocuments(q), x => x.Number == "PZ 13/M" && x.InvoiceNumber == null && x.DocumentType == "P");
            Assert.Contains(gr.QueryDocumentEntries(q), x => x.DocumentNumber == "PZ 13/M" && x.Unit == "szt13");
            // a deleted line of the release is left out; a price correction of it is listed at the price before
            SalesDoc(913603, "P", "KC 13/M", D2);
            Exec(@"update dokument_sp set nr_dok_powiazanego = 'WZ 13/M' where doksp_id = 913603; update pozycja set status = 'K', cena_przed = 8 where poz_id = 913603;
                   insert into pozycja (poz_id, doksp_id, dokmag_id, art_id, ilosc, cena, nr_stawki_vat, status) values (913604, 913601, 913601, 913001, 1, 5, 913, 'S')");
            // Sorting by price puts the correction's 8 first and the sale's 10 second, whatever
            // order the query uses.
            var rel = new JpkDepotReleaseRepository(SVDBManager.OpenConnection()).QueryDocumentEntries(q).OrderBy(x => x.NetUnitPrice).ToArray();
            // The sale line is listed at 10, the price before the discount; the WS API test reads
            // 9.70 for a line of this kind.
            Assert.Equal(new[] { 8m, 10m }, rel.Select(x => x.NetUnitPrice));
            Assert.Equal("KC 13/M", rel[0].SaleDocumentNumber);
            Assert.Equal("WZ-S 13/M", rel[1].SaleDocumentNumber);
            Assert.All(rel, x => Assert.Equal("WZ 13/M", x.DocumentNumber));
        }

        [Fact]
        public void WsApi_CustomerDownloadsNewInvoicesAndGoodsIssuesOnce()
        {
            Base();
            var d = new DateTime(2003, 3, 13);
            SalesDoc(913701, "F", "FV 13/W", d);
            // Pointing the invoice line at the WZ makes the same line appear in both the invoice
            // and the goods-issue downloads.
            Exec(@"insert into dokument_mag (dokmag_id, kontr_id, rodzaj, status, numer, data_wystawienia, netto, vat) values (913701, 913001, 'W', 'W', 'WZ 13/W', :d, 29.10, 6.69);
                   update pozycja set dokmag_id = 913701 where poz_id = 913701", new { d });
            var inv = Assert.Single(new InvoiceWSAPIService().GetInvoice(913001, "127.0.0.1"));
            // With Skonto 3, the unit price 9.70 equals 10 less 3 percent, and the line worth
            // 29.10 is 3 × 9.70.
            Assert.Equal(3m, inv.Skonto);
            var line = Assert.Single(inv.Entries);
            Assert.Equal(9.70m, line.UnitPrice.Net);
            Assert.Equal(29.10m, line.Worth.Net);
            Assert.Equal("W", Scalar<string>("select status_pob from dokument_sp_pobrane where doksp_id = 913701"));
            Assert.Empty(new InvoiceWSAPIService().GetInvoice(913001, "127.0.0.1"));
            SalesDoc(913702, "K", "KOR 13/W", d);
            Exec("update dokument_sp set id_powiazanego = 913701 where doksp_id = 913702; update pozycja set status = 'K', ilosc = 1, ilosc_przed = 3, cena_przed = 10 where poz_id = 913702");
            var kor = Assert.Single(new InvoiceCorrectionWSAPIService().GetInvoiceCorrection(913001, "127.0.0.1"));
            Assert.Equal("FV 13/W", kor.InvoiceNumber);
            Assert.Equal(3m, Assert.Single(kor.Entries).QuantityBefore);
            Assert.Empty(new InvoiceCorrectionWSAPIService().GetInvoiceCorrection(913001, "127.0.0.1"));
            var gi = Assert.Single(new GoodsIssueWSAPIService().GetGoodsIssue(913001, "127.0.0.1"));
            // The goods-issue line is expected at 30.00, which is 3 × 10, where the invoice for
            // the same line shows 29.10.
            Assert.Equal(30.00m, Assert.Single(gi.Entries).Worth.Net);
            Assert.Empty(new GoodsIssueWSAPIService().GetGoodsIssue(913001, "127.0.0.1"));
            // without the lock the caller confirms the download itself
            Exec("insert into dokument_mag (dokmag_id, kontr_id, rodzaj, status, numer, data_wystawienia) values (913703, 913001, 'W', 'W', 'WZ 13/W2', :d)", new { d });
            // With the third argument false, the service does not mark the document, so a second
            // call returns it again.
            Assert.Single(new GoodsIssueWSAPIService().GetGoodsIssue(913001, "127.0.0.1", false));
            Assert.Single(new GoodsIssueWSAPIService().GetGoodsIssue(913001, "127.0.0.1", false));
            // SetDownloadStatusDone writes status 'W' to the depot download log for this document,
            // branch address and customer, after which the default call has nothing to return.
            new DownloadLogService().SetDownloadStatusDone(913703, "127.0.0.1", 913001);
            Assert.Equal("W", Scalar<string>("select status_pob from dokument_mag_pobrane where dokmag_id = 913703"));
            Assert.Empty(new GoodsIssueWSAPIService().GetGoodsIssue(913001, "127.0.0.1"));
        }

        [Fact]
        public void WsApi_DocumentMarkedByAnotherRequestIsLeftToIt()
        {
            Base();
            var d = new DateTime(2003, 3, 13);
            SalesDoc(913720, "F", "FV 20/W", d); SalesDoc(913721, "F", "FV 21/W", d);
            SalesDoc(913722, "K", "KOR 22/W", d); SalesDoc(913723, "K", "KOR 23/W", d);
            // The two K documents need correction lines, status 'K', to be returned by the
            // correction service.
            Exec("update pozycja set status = 'K' where poz_id in (913722, 913723)");
            // another request marks the other document of a pair in progress while this one downloads the first
            Exec(@"create or replace function t913_zajety() returns trigger language plpgsql as $$ begin
                       insert into dokument_sp_pobrane (doksp_id, status_pob) select new.doksp_id # 1, 'Z' where new.doksp_id between 913720 and 913723
                           and not exists (select 1 from dokument_sp_pobrane where doksp_id = new.doksp_id # 1);
                       return null; end $$;
                   drop trigger if exists t913_zajety on dokument_sp_pobrane;
                   create trigger t913_zajety after insert on dokument_sp_pobrane for each row execute function t913_zajety()");
            // The trigger and function are dropped in finally, so a failed assert does not leave
            // them on the shared download-log table.
            try
            {
                // The partner invoice is already marked 'Z' when the service looks for more, so
                // exactly one invoice with one line is returned; the same holds for the
                // corrections.
                Assert.Single(Assert.Single(new InvoiceWSAPIService().GetInvoice(913001, "127.0.0.1")).Entries);
                Assert.Single(Assert.Single(new InvoiceCorrectionWSAPIService().GetInvoiceCorrection(913001, "127.0.0.1")).Entries);
                // Two 'Z' rows are expected, one written by the trigger for each pair; the
                // downloaded documents themselves are not left in 'Z'.
                Assert.Equal(2, Scalar<int>("select count(*) from dokument_sp_pobrane where doksp_id between 913720 and 913723 and status_pob = 'Z'"));
            }
            finally { Exec("drop trigger t913_zajety on dokument_sp_pobrane; drop function t913_zajety()"); }
        }
    }
}
