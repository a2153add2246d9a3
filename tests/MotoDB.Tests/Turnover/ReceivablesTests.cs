/*
 * Runs the `SVRaport` receivables reports on two invoices and checks per-document,
 * per-main-contractor and overdue-bucket results. `Documents` rebuilds the fixture: a user,
 * contractors 98007 (main) and 98008 of fiks group FX98007, a cash payment method, and two sale
 * documents with their receivables and repayments. All due dates are 10 days before today.
 * `Report` fixes every argument of the per-document report except the repayment option, the
 * aggregation and the contractor.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoCls;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Turnover.Db;
using Opcja = SelroTro.MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia;
using Agr = SelroTro.MotoCls.WierzytelnosciAgregacja.RodzajAgregacji;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Receivables reports (contractors 98007/98008 of fiks group FX98007, branch 98007).</summary>
    public class ReceivablesTests
    {
        /// <summary>
        /// The branch id and the contractor id share the value 98007.
        /// </summary>
        internal const int F = 98007, K = 98007;
        /// <summary>
        /// The issue date lies 20 days back, before the due dates at today − 10.
        /// </summary>
        static readonly DateTime Day = DateTime.Today.AddDays(-20);

        /// <summary>Invoice 123 paid 23 and due 10 days ago (main branch); invoice 50 paid in full (second branch); cash payment method 98070.</summary>
        internal static void Documents()
        {
            User(K, "Opiekun W98");
            Contractor(K, "T98W", K, fiks: "FX98007");
            // The second contractor is in the same fiks group but is not the main one (`glowna`
            // 'N').
            Contractor(K + 1, "T98X", K, fiks: "FX98007", glowna: "N");
            // Payment method 98070 is recreated with `gotowka` 'T'.
            Exec(@"delete from wierzytelnosc_splata where wierz_id in (98071,98072); delete from wierzytelnosc where wierz_id in (98071,98072);
                   delete from kasa_pozycja where doksp_id in (98071,98072);
                   delete from s_sposob_platnosci where nr_sposobu_platnosci = 98070; insert into s_sposob_platnosci(nr_sposobu_platnosci, nazwa, gotowka) values (98070, 'Gotowka 98', 'T')");
            SaleDoc(98071, 'F', K, Day, F);
            SaleDoc(98072, 'F', K + 1, Day, F);
            // Receivable 98071 is 123, of which 23 is repaid, with `splacona` 'C'. Receivable
            // 98072 is 50 and fully repaid, with 'T'. The parameters `:K`, `:K2` and `:F` come
            // from the anonymous object.
            Exec(@"update dokument_sp set netto=100, vat=23, termin_platnosci=current_date-10 where doksp_id=98071;
                   update dokument_sp set netto=50, vat=0, termin_platnosci=current_date-10 where doksp_id=98072;
                   insert into wierzytelnosc(wierz_id,doksp_id,kontr_id,typ,wartosc,wartoscpln,splacona,splacona_kwota,splacona_kwota_pln,filia_id,import,data_splaty,termin_platnosci)
                     values (98071,98071,:K,'W',123,123,'C',23,23,:F,'N',null,current_date-10),(98072,98072,:K2,'W',50,50,'T',50,50,:F,'N',current_date-5,current_date-10);
                   insert into wierzytelnosc_splata(wierz_id,data_splaty,wartosc,wartosc_pln,status) values (98071,current_date-3,23,23,'W'),(98072,current_date-5,50,50,'W')",
                new { K, K2 = K + 1, F });
        }

        /// <summary>
        /// The report is filtered to branch `F` and to type 'W'. The three date arguments are left
        /// at `DateTime.MinValue`.
        /// </summary>
        static DataTable Report(Opcja opcja, Agr agr, int kontr = K) =>
            new SVRaport().ZwrocWierzytelnosciRaport(DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, kontr, opcja, new[] { F }, "'W'", true, 0, "", false, 0,
                DateTime.Now, null, agr, false, -1, -1);

        [Fact]
        public void ReceivablesPerDocumentBySettlementState()
        {
            Documents();
            var open = Report(Opcja.NIESPLACONE, Agr.DOKUMENTOW);
            Assert.Equal("DOC98071", open.Rows.Cast<DataRow>().Single()["numer"]);
            Assert.Equal(new[] { "DOC98071" }, Report(Opcja.SPLACONE_I_CZEsCIOWO, Agr.DOKUMENTOW).Rows.Cast<DataRow>().Select(r => r["numer"]));
            Assert.Equal(new[] { "DOC98072" }, Report(Opcja.SPLACONE_I_CZEsCIOWO, Agr.DOKUMENTOW, K + 1).Rows.Cast<DataRow>().Select(r => r["numer"]));
            // The fully repaid invoice of 98008 does not appear among the unpaid ones.
            Assert.Empty(Report(Opcja.NIESPLACONE, Agr.DOKUMENTOW, K + 1).Rows.Cast<DataRow>());
            // Paid in cash through the till: the payment method becomes cash, or "Mieszane" when only part of it.
            Exec("insert into kasa_pozycja(doksp_id, wartosc) values (98071, 10)");
            Assert.Equal("Mieszane", Report(Opcja.NIESPLACONE, Agr.DOKUMENTOW).Rows[0]["sposob_platnosci"]);
        }

        [Fact]
        public void ReceivablesAggregatedPerMainContractor()
        {
            Documents();
            // Contractor 0 with the aggregating overload returns one row per fiks group, found
            // below by its fiks value.
            var t = new SVRaport().ZwrocWierzytelnosciRaport(DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, 0, Opcja.NIEPRZETERMINOWANE, new[] { F }, "'W'", true, 0, "", false, 0);
            var row = t.Rows.Cast<DataRow>().Single(r => (string)r["fiks"] == "FX98007");
            // both branches of the fiks group under the main one
            Assert.Equal(K, row["kontr_id"]);
            Assert.Equal("T98W", row["skrot_kontr"]);
            Assert.Equal(2, row["ilosc_dok"]);
            // The sums are 100 + 50 = 150 net, 23 + 0 = 23 VAT, 123 + 50 = 173 in value, 23 + 50 =
            // 73 repaid, and 173 − 73 = 100 remaining.
            Assert.Equal(new[] { 150m, 23m, 173m, 73m, 173m, 100m }, new[] { "netto", "vat", "wartosc_wierz", "splacona_pln", "wartoscpln_wierz", "pozostalo_pln" }.Select(c => (decimal)row[c]));
        }

        [Fact]
        public void OverdueBucketsPerContractor()
        {
            Documents();
            var row = new SVRaport().ZwrocWierzytelnosciZestawienieRaport(K, new[] { F }, true, 0).Rows.Cast<DataRow>().Single();
            Assert.Equal("T98W", row[0]);
            // Columns 2 to 9 are read. The 100 still owed on 98071 falls in one bucket column and
            // again in the last two columns.
            Assert.Equal(new[] { 0m, 0m, 100m, 0m, 0m, 0m, 100m, 100m }, Enumerable.Range(2, 8).Select(i => Convert.ToDecimal(row[i])));
            // The due date 10 days back gives 10 in `dni`.
            Assert.Equal(10, Convert.ToInt32(row["dni"]));
        }
    }
}
