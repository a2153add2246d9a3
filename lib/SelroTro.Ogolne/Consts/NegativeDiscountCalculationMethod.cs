namespace SelroTro.Ogolne.Consts
{
    public static class NegativeDiscountCalculationMethod
    {
        /// <summary>
        /// Method from the contractor flag kontrahent.wyliczanie_ujemnego_rabatu ('B' base price without limits,
        /// 'D' retail price, otherwise purchase price); an article marked for markup on its base price
        /// (narzut_cena_bazowa) always starts from the base price.
        /// </summary>
        public static CalculationMethodNegativeDiscount GetMethod(char contractorFlag, bool basePriceNegativeDiscount)
        {
            if (basePriceNegativeDiscount || contractorFlag == 'B') return CalculationMethodNegativeDiscount.PriceWithoutAdditionalCalculations;
            return contractorFlag == 'D' ? CalculationMethodNegativeDiscount.ByRetailPrice : CalculationMethodNegativeDiscount.ByPurchasePrice;
        }
    }
}
