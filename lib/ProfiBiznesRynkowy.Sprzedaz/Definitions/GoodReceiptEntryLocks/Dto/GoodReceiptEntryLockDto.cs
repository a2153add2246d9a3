using System;

namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto
{
    /// <summary>The quantity of a goods-receipt line still locked by another line (sum of its lock events).</summary>
    public class GoodReceiptEntryLockDto
    {
        public int LockedGoodReceiptEntryId { get; set; }
        public int LockSourceEntryId { get; set; }
        public DateTime LockedGoodReceiptIssueDate { get; set; }
        public decimal LockedQuantity { get; set; }
    }
}
