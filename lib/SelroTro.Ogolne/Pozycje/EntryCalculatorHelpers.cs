using System;

namespace SelroTro.Ogolne.Pozycje
{
    public static class EntryCalculatorHelpers
    {
        /// <summary>Unit price less the document's skonto percent, rounded to 2 places.</summary>
        public static decimal ApplySkonto(decimal price, decimal skonto)
        {
            return Math.Round(price * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero);
        }
    }
}
