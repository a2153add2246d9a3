using System;

namespace SelroTro.Ogolne.Extensions
{
    public static class DecimalExtensions
    {
        /// <summary>An amount of money: rounded to 2 places, halves away from zero (2.345 gives 2.35).</summary>
        public static decimal RoundAmount(this decimal value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>The price factor of a discount given in percent: 20 gives 0.8 (price * factor = price after discount).</summary>
        public static decimal FromDiscountPercent(this decimal percent)
        {
            return (100m - percent) / 100m;
        }

        /// <summary>The factor of a VAT (or mark-up) rate given in percent: 23 gives 1.23.</summary>
        public static decimal FromVatRatePercent(this decimal percent)
        {
            return (100m + percent) / 100m;
        }

        /// <summary>Gross worth of a net amount at a VAT rate in percent (not rounded): 100 at 23 gives 123.</summary>
        public static decimal ToGrossWorth(this decimal net, decimal vatPercent)
        {
            return net * vatPercent.FromVatRatePercent();
        }

        /// <summary>Net worth of a gross amount at a VAT rate in percent (not rounded): 123 at 23 gives 100.</summary>
        public static decimal ToNetWorth(this decimal gross, decimal vatPercent)
        {
            return gross / vatPercent.FromVatRatePercent();
        }
    }
}
