/*
 * Builds an invoice correction read model from a header DTO, copying every field except ID. It
 * starts an empty entry list, which AddRange fills with one InvoiceCorrectionEntry per DTO. Unlike
 * Invioce, it passes no discount to the entries, which keep their raw values.
 */
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.WSAPI.Models.InvoicesCorrection
{
    public class InvoiceCorrection
    {
        public string Number { get; set; }

        public string CorrectionTitle { get; set; }

        public string InvoiceNumber { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime TransactionDate { get; set; }

        public DateTime PaymentTerm { get; set; }

        public decimal NetWorth { get; set; }

        public decimal VatWorth { get; set; }

        /// <summary>
        /// Computed on each read from the stored values. For example, 200 net plus 46 VAT gives
        /// 246.
        /// </summary>
        public decimal GrossWorth => NetWorth + VatWorth;

        public IList<InvoiceCorrectionEntry> Entries { get; set; }

        public InvoiceCorrection(InvoiceCorrectionHeaderDto item)
        {
            this.Number = item.Number;
            this.CorrectionTitle = item.CorrectionTitle;
            this.InvoiceNumber = item.InvoiceNumber;
            this.IssueDate = item.IssueDate;
            this.TransactionDate = item.TransactionDate;
            this.PaymentTerm = item.PaymentTerm;
            this.NetWorth = item.NetWorth;
            this.VatWorth = item.VatWorth;

            Entries = new List<InvoiceCorrectionEntry>();
        }

        /// <summary>
        /// Adds to the entries already present rather than replacing them, so calling it twice
        /// duplicates the lines.
        /// </summary>
        internal void AddRange(IList<InvoiceCorrectionEntryDto> entries)
        {
            foreach (var entry in entries)
            {
                Entries.Add(new InvoiceCorrectionEntry(entry));
            }
        }
    }
}
