/*
 * Carries one invoice header from the data source. Invioce copies every field except ID and passes
 * Skonto on to the entries.
 */
using System;

namespace SelroTro.MotoDB.WSAPI.Models
{
    public class InvioceHeaderDto
    {
        public int ID { get; set; }

        public string Number { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime TransactionDate { get; set; }

        public DateTime PaymentTerm { get; set; }

        public decimal NetWorth { get; set; }

        public decimal VatWorth { get; set; }

        public decimal Skonto { get; set; }

        public int PaymentTypeId { get; set; }
    }
}
