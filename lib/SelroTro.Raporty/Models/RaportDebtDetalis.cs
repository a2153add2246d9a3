using System;

namespace SelroTro.Raporty.Models
{
    /// <summary>
    /// Criteria of the debt-payments report. Int filters apply when not 0, bool filters when true;
    /// PaymentMethodID applies when above 0. RaportType is a comma-separated list of entry types (wierzytelnosc.typ).
    /// </summary>
    public class RaportDebtDetalis
    {
        public int PaymentMethodID { get; set; }
        public string RaportType { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public int ContID { get; set; }
        public int BranchOffice { get; set; }
        public int GuardianContr { get; set; }
        public bool BOContractor { get; set; }
        public string ContBOID { get; set; }
        public bool ContractorActive { get; set; }
    }
}
