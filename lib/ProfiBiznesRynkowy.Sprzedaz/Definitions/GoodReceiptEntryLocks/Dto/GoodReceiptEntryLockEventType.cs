namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto
{
    /// <summary>Why the locked quantity of a goods-receipt line changed (pozycja_blokada_zdarzenie.typ_zdarzenia).</summary>
    public enum GoodReceiptEntryLockEventType
    {
        Lock = 1,
        Unlock = 2,
        SalesDocument = 3,
        SalesDocumentCanceled = 4,
        Commission = 5,
        StockTakingCommission = 6
    }
}
