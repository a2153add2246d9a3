/*
 * Inputs for a check: a contractor, the current date, a document number and a document value.
 */
using System;

namespace SelroTro.MotoDB.LogisticMinimum.Models
{
    public class MinLogicInput
    {
        public int ContractorId { get; set; }
        public DateTime CurrentDate { get; set; }
        public string DocumentNumber { get; set; }
        public decimal CurrentDocumentValueForCheck { get; set; }

    }
}
