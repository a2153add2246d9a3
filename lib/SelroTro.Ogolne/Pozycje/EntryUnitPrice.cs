using System;

namespace SelroTro.Ogolne.Pozycje
{
    /// <summary>
    /// Unit price of a document line: the list net price less the document discount (skonto, percent),
    /// rounded to 0.01, and the gross unit price built from it.
    /// </summary>
    public class EntryUnitPrice
    {
        public EntryUnitPrice(decimal netPrice, decimal percentVat, decimal skonto)
        {
            PercentVat = percentVat;
            Skonto = skonto;
            Net = Math.Round(netPrice * (1 - skonto / 100m), 2, MidpointRounding.AwayFromZero);
            Gross = Math.Round(Net * (1 + percentVat / 100m), 2, MidpointRounding.AwayFromZero);
        }

        public decimal Net { get; }
        public decimal Gross { get; }
        public decimal PercentVat { get; }
        public decimal Skonto { get; }
    }
}
