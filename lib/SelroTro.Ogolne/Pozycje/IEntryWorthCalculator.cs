namespace SelroTro.Ogolne.Pozycje
{
    /// <summary>Computes the net, VAT and gross worth of a line from its unit price and quantity.</summary>
    public interface IEntryWorthCalculator
    {
        void Calculate(EntryWorth worth, EntryUnitPrice unitPrice, decimal quantity);
    }
}
