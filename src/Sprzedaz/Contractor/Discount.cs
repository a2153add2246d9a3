/*
 * Turns a discount rate into a customer price. A rate of zero or more is applied to the retail
 * price. A negative rate starts from a price chosen by the contractor's calculation method, and
 * that price is then either multiplied or divided by a rate conversion, depending on
 * HasCalculateByMarkup. Every result is rounded with RoundAmount.
 */
using SelroTro.MotoDB.Sprzedaz.Prices.Params;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.Sprzedaz.Contractor
{
    public class Discount
    {
        public decimal Rate { get; }

        /// <summary>
        /// Zero counts as positive, so a zero rate takes the retail-price path.
        /// </summary>
        public bool IsPositive => Rate >= 0;

        public bool IsNegative => !IsPositive;

        private Discount(decimal rate)
        {
            Rate = rate;
        }

        public static Discount Create(decimal rate)
        {
            return new Discount(rate);
        }

        public CustomerPrice GenerateCustomerPrice(GenerateCustomerPriceParams param)
        {
            if(IsNegative)
                return ApplyDiscount(GetPriceForNegativeDiscountRate(param), param.HasCalculateByMarkup);                

            return CustomerPrice.Create((GetRetailPrice(param) * Rate.FromDiscountPercent()).RoundAmount(), this);
        }

        private decimal GetPriceForNegativeDiscountRate(GenerateCustomerPriceParams param)
        {
            switch (param.Contractor.NegativeDiscountMethodCalculation)
            {
                case CalculationMethodNegativeDiscount.PriceWithoutAdditionalCalculations:
                    return param.Article.BasePrice / param.ExchangeRates.GetExportRateOf(param.Contractor.CurrencyId);

                case CalculationMethodNegativeDiscount.ByRetailPrice:
                    return GetRetailPrice(param);

                // Any other method uses the base price scaled by the base-currency rate when
                // HasCalculatedBySpecialExchange is 'T', and the FIFO price otherwise; both are
                // divided by the export rate of the contractor's currency.
                default:
                    if (param.HasCalculatedBySpecialExchange == 'T')
                    {
                        return param.ExchangeRateOfBaseCurrency * param.Article.BasePrice / param.ExchangeRates.GetExportRateOf(param.Contractor.CurrencyId);
                    }

                    return param.Article.FifoPrice / param.ExchangeRates.GetExportRateOf(param.Contractor.CurrencyId);
            }
        }

        private decimal GetRetailPrice(GenerateCustomerPriceParams param) => RetailPrice.From(new ArticleExchangeParams(param.Article.BaseSalesCurrencyId,
                param.Article.BaseSalesPrice, param.Article.Prefix), param.ExchangeRates, param.Contractor.CurrencyId).Value;

        private CustomerPrice ApplyDiscount(decimal price, bool hasIncludeMarkupInPrice)
        {
            // hasIncludeMarkupInPrice alone decides which of the two rate conversions applies;
            // GenerateCustomerPrice passes HasCalculateByMarkup into it.
            if (!hasIncludeMarkupInPrice)
                return CustomerPrice.Create((price / Rate.FromVatRatePercent()).RoundAmount(), this);

            return CustomerPrice.Create((price * Rate.FromDiscountPercent()).RoundAmount(), this);
        }
    }
}
