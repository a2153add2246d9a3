namespace SelroTro.Ogolne.Abstractions.Depot
{
    /// <summary>Data access for releasing goods-issue lines from warehouse locations with a scanner.</summary>
    public interface IDepotReleaseRepository
    {
        void ReleaseUsingScanner(int entryId, decimal quantityToRelease, int articleDepotId, int locationId);
        string QuerySelectedDeliveryDocumentType(int entryId);
        bool HasAssociatedSourceOfSale(int entryId);
        decimal QueryAvailableRegularQuantityToRelease(int entryId);
        decimal QueryAvailableCommissionQuantityToRelease(int entryId);
    }
}
