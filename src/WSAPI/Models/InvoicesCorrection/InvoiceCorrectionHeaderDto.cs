/*
 * Carries one invoice correction header from the data source. InvoiceCorrection copies every field
 * except ID. Unlike the invoice header, it has no Skonto or payment type.
 */
using System;

namespace SelroTro.MotoDB.WSAPI.Models.InvoicesCorrection
{
    public class InvoiceCorrectionHeaderDto
    {
        public int ID { get; set; }

        public string Number { get; set; }

        public string CorrectionTitle { get; set; }

        public string InvoiceNumber { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime TransactionDate { get; set; }

        public DateTime PaymentTerm { get; set; }

        public decimal NetWorth { get; set; }

        public decimal VatWorth { get; set; }
    }
}
