namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto
{
    /// <summary>A goods-receipt line with its quantity still free to lock.</summary>
    public class GoodReceiptEntryDto
    {
        public int EntryId { get; set; }
        public decimal AvailableQuantity { get; set; }
    }
}
