using System;

namespace PBR.Enova.Repository.Models
{
    /// <summary>
    /// Payment state of a document as exported from the Enova accounting system.
    /// </summary>
    public class EnovaPayment
    {
        public string DocumentSymbol { get; set; }
        public DateTime ExportDate { get; set; }
        public decimal PaymentAmount { get; set; }
        public decimal PaymentAmountPLN { get; set; }
        public decimal Remaining { get; set; }
    }
}
