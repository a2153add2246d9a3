using System;

namespace SelroTro.Ogolne.Pozycje
{
    /// <summary>Worth from the net unit price: net = price × quantity, VAT on the net worth, gross = net + VAT (each rounded to 0.01).</summary>
    public class EntryWorthFromNetPriceCalculator : IEntryWorthCalculator
    {
        public void Calculate(EntryWorth worth, EntryUnitPrice unitPrice, decimal quantity)
        {
            worth.Net = Math.Round(unitPrice.Net * quantity, 2, MidpointRounding.AwayFromZero);
            worth.Vat = Math.Round(worth.Net * unitPrice.PercentVat / 100m, 2, MidpointRounding.AwayFromZero);
            worth.Gross = worth.Net + worth.Vat;
        }
    }
}
