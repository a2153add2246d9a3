namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto
{
    /// <summary>A signed change of the quantity of a goods-receipt line locked by another line.</summary>
    public class GoodReceiptEntryLockEventDto
    {
        public int LockSourceEntryId { get; set; }
        public int LockedGoodReceiptEntryId { get; set; }
        public decimal LockedQuantityDiff { get; set; }
        public GoodReceiptEntryLockEventType EventType { get; set; }
    }
}
