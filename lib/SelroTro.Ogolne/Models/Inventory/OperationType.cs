namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>What to do with the sale lock (magazyn.blokadaremanent) of a location's articles.</summary>
    public enum OperationType
    {
        Lock,
        Unlock,
        /// <summary>A location being counted: its articles are locked for sale.</summary>
        Remanent = Lock,
    }
}
