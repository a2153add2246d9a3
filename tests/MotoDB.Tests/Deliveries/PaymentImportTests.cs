/*
 * Imports payments from the accounting sync through PaymentFactory on one open connection. The
 * factory picks the payment type from Overpayment and the sign of Gross. ImportPayment returns
 * null on success and an exception describing the failure otherwise. The checks read the
 * wierzytelnosc rows back directly.
 */
using System;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Import;
using Xunit;
using static MotoDB.Tests.Deliveries.Db;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Payments from the accounting sync, through PaymentFactory as SVWierzytelnosc.ImportPayments uses it.</summary>
    public class PaymentImportTests
    {
        [Fact]
        public void FactoryPicksTheKindAndBooksFullPaymentAndOverpaymentOrReportsErrors()
        {
            // Sets up a 50 debt for document 98540, makes sure 98541 has none, and maps contractor
            // 98542 to sync id 7542.
            Exec(@"delete from wierzytelnosc_splata where wierz_id in (select wierz_id from wierzytelnosc where doksp_id = 98540); delete from wierzytelnosc where doksp_id in (98540, 98541);
                   insert into wierzytelnosc (doksp_id, kontr_id, wartosc, splacona, splacona_kwota, splacona_kwota_pln) values (98540, 98500, 50, 'N', 0, 0);
                   delete from wierzytelnosc where kontr_id = 98542; delete from optisync_mapping where pbr_id = 98542;
                   insert into optisync_mapping (pbr_id, mp_interface, optisync_id, creation_date, modification_date, mapping_data) values (98542, 1, 7542, now(), now(), '')");
            // With a negative gross, Overpayment decides between OverPayment and PaymentToRemove;
            // a default Payment fits neither and throws NotSupportedException.
            Assert.IsType<OverPayment>(PaymentFactory.GetDetailedPayment(new Payment { Overpayment = true, Gross = -5 }));
            Assert.IsType<PaymentToRemove>(PaymentFactory.GetDetailedPayment(new Payment { Overpayment = false, Gross = -5 }));
            Assert.Throws<NotSupportedException>(() => PaymentFactory.GetDetailedPayment(new Payment()));
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                var full = new Payment { DocumentSyncId = 98540, Gross = 50, DocumentValue = 50, PaymentDate = DateTime.Today.ToString() };
                // Paying the full 50 against a value of 50 marks the debt paid with 50 recorded.
                Assert.Null(PaymentFactory.GetDetailedPayment(full).ImportPayment(c));
                Assert.Equal("T|50", Scalar<string>("select splacona || '|' || trim_scale(splacona_kwota) from wierzytelnosc where doksp_id = 98540"));
                full.DocumentSyncId = 98541;
                // With no debt for document 98541, the error message says it does not exist.
                Assert.Contains("does not exist", PaymentFactory.GetDetailedPayment(full).ImportPayment(c).Message);
                // The contractor synced under AddContrahent gets the overpayment; a code with no mapping is reported.
                Assert.Null(PaymentFactory.GetDetailedPayment(new Payment { Overpayment = true, ContractorCode = "98542", Gross = 5 }).ImportPayment(c));
                // The overpayment is stored for contractor 98542 as an unpaid type-N record of 5.
                Assert.Equal("N|N|5", Scalar<string>("select typ || '|' || splacona || '|' || trim_scale(splacona_kwota) from wierzytelnosc where kontr_id = 98542"));
                // For a code with no mapping, the error message names the code.
                Assert.Contains("K985", PaymentFactory.GetDetailedPayment(new Payment { Overpayment = true, ContractorCode = "K985", Gross = 5 }).ImportPayment(c).Message);
            }
        }
    }
}
