namespace SelroTro.Ogolne.Abstractions.Sprzedaz
{
    /// <summary>Purchase prices of document lines.</summary>
    public interface IPurchasePriceRepository
    {
        /// <summary>Unit purchase price of a line in the home currency.</summary>
        decimal QueryEntryPurchasePrice(int entryId);

        /// <summary>Purchase price of a line as stored for its position.</summary>
        decimal QueryPositionPurchasePrice(int entryId);
    }
}
