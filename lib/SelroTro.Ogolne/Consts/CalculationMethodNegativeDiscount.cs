namespace SelroTro.Ogolne.Consts
{
    /// <summary>Which article price a contractor's negative discount (surcharge) starts from.</summary>
    public enum CalculationMethodNegativeDiscount
    {
        /// <summary>FIFO purchase price (or base price at the special rate).</summary>
        ByPurchasePrice,
        /// <summary>Base price, nothing else applied.</summary>
        PriceWithoutAdditionalCalculations,
        /// <summary>Retail price.</summary>
        ByRetailPrice
    }
}
