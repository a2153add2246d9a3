using System;

namespace SelroTro.Ogolne.Prints
{
    /// <summary>Line values of a WZ printout.</summary>
    public static class DocumentValueCalculator
    {
        /// <summary>
        /// Net unit price = price less the discount (percent); retail price = base sales price plus VAT.
        /// On invoice pricing VAT is added to the net line value; otherwise (receipt pricing) the
        /// gross unit price is rounded first and multiplied by the quantity. Money is rounded to 0.01.
        /// </summary>
        public static DocumentValue CalculateWzValue(int amount, decimal price, decimal baseSalesPrice, decimal vatRate, decimal discount, bool isInvoice)
        {
            decimal vat = 1 + vatRate / 100m;
            decimal netto = Round(price * (1 - discount / 100m));
            decimal brutto = isInvoice ? Round(Round(netto * amount) * vat) : Round(Round(netto * vat) * amount);
            return new DocumentValue
            {
                NettoPrice = netto,
                RetailPriceBrutto = Round(baseSalesPrice * vat),
                BruttoValue = brutto,
            };
        }

        private static decimal Round(decimal value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }
    }
}
