/*
 * Holder for a contractor's sales-lock settings. The nullable limits let a setting be absent, and
 * the two bool properties come from text flags.
 */
using System;

namespace SelroTro.MotoCls.Models.Contractor
{
    /// <summary>
    /// Sales-lock settings of a contractor (kontrahent lock columns).
    /// </summary>
    public class ContractorLockInfo
    {
        public int ContractorId { get; set; }
        public string NIP { get; set; }
        public string IncludeWZChar { get; set; }
        public string LockKind { get; set; }
        public string UnLockKind { get; set; }
        public DateTime? UnLockDateTime { get; set; }
        public decimal? MaxInvoiceExpireDays { get; set; }
        public decimal? MaxWZExpireDays { get; set; }
        public decimal? MaxDebtAmount { get; set; }
        public string NipLockChar { get; set; }
        /// <summary>
        /// True only for exactly "T"; null or any other text counts as off.
        /// </summary>
        public bool IncludeWZ => IncludeWZChar == "T";
        public bool NipLock => NipLockChar == "T";
    }
}
