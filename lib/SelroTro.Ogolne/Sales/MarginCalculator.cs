namespace SelroTro.Ogolne.Sales
{
    /// <summary>Margin (on the selling price) and markup (on the purchase price) in percent, and the margin value.</summary>
    public class MarginCalculator
    {
        /// <summary>(sale - purchase) / sale * 100; null when the selling price is 0.</summary>
        public decimal? CalculateMargin(decimal purchasePrice, decimal salePrice)
        {
            if (salePrice == 0) return null;
            return System.Math.Round((salePrice - purchasePrice) / salePrice * 100, 2, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>(sale - purchase) / purchase * 100; null when the purchase price is 0.</summary>
        public decimal? CalculateMarkUp(decimal purchasePrice, decimal salePrice)
        {
            if (purchasePrice == 0) return null;
            return System.Math.Round((salePrice - purchasePrice) / purchasePrice * 100, 2, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>Margin in percent of a net worth: (net - purchase) / net * 100, rounded to 2 places; 0 when the net worth is 0.</summary>
        public decimal CalculateMarginPercent(decimal netWorth, decimal purchaseWorth)
        {
            if (netWorth == 0) return 0;
            return System.Math.Round((netWorth - purchaseWorth) / netWorth * 100, 2, System.MidpointRounding.AwayFromZero);
        }

        public decimal CalculateMarginWorth(decimal purchasePrice, decimal salePrice, decimal quantity)
        {
            return System.Math.Round((salePrice - purchasePrice) * quantity, 2, System.MidpointRounding.AwayFromZero);
        }
    }
}
