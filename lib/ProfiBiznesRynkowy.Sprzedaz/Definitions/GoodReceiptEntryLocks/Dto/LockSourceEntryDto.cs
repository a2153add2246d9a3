namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto
{
    /// <summary>A line (e.g. a shortage line) that locks goods-receipt stock of its article.</summary>
    public class LockSourceEntryDto
    {
        public int ArticleId { get; set; }
        public int EntryId { get; set; }
        public decimal Quantity { get; set; }
    }
}
