/*
 * Builds an invoice read model from a header DTO. The constructor copies the header fields and
 * starts an empty entry list. AddRange then fills that list, passing the header's Skonto into each
 * InvoiceEntry.
 */
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.WSAPI.Models
{
    public class Invioce
    {
        public Invioce(InvioceHeaderDto item)
        {
            this.Number = item.Number;
            this.IssueDate = item.IssueDate;
            this.TransactionDate = item.TransactionDate;
            this.PaymentTerm = item.PaymentTerm;
            this.NetWorth = item.NetWorth;
            this.VatWorth = item.VatWorth;
            this.PaymentTypeId = item.PaymentTypeId;
            this.Skonto = item.Skonto;

            Entries = new List<InvoiceEntry>();
        }

        public string Number { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime TransactionDate { get; set; }

        public DateTime PaymentTerm { get; set; }

        public decimal NetWorth { get; set; }

        public decimal VatWorth { get; set; }

        /// <summary>
        /// Computed on every read, so changes to NetWorth or VatWorth show at once. For example,
        /// 100 net plus 23 VAT gives 123.
        /// </summary>
        public decimal GrossWorth => NetWorth + VatWorth;

        public int PaymentTypeId { get; set; }

        public decimal Skonto { get; set; }

        public IList<InvoiceEntry> Entries { get; set; }

        /// <summary>
        /// Appends to any entries already present, so a second call adds the same lines again.
        /// </summary>
        internal void AddRange(IList<InvoiceEntryDto> entries)
        {
            foreach (var entry in entries)
            {
                Entries.Add(new InvoiceEntry(entry, this.Skonto));
            }
        }
    }
}
