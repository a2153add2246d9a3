/*
 * Decides how a contractor's price is formed. A positive special price wins outright; otherwise
 * all inputs are bundled, and the discount built from the contractor's rate computes the price.
 */
using SelroTro.MotoDB.Sprzedaz.Contractor;
using SelroTro.MotoDB.Sprzedaz.Exchange;
using SelroTro.MotoDB.Sprzedaz.Prices.Params;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;
using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.Sprzedaz.Prices.Generators
{
    public class CustomerPriceGenerator
    {
        public CustomerPrice GeneratePrice(ContractorInformation contractor, ArticleInformation article,
            bool hasDiscountByMarkup, decimal exchangeRateOnProduct, decimal discountRateForContractor,
            char specialExchangeEnum, ExchangeRates exchangeRates)
        {
            // A special price of 0 or below counts as absent and falls through to the discount
            // path.
            if ( article.SpecialPrice > 0)
                return CustomerPrice.AsSpecial( article.SpecialPrice );

            var generateParams = new GenerateCustomerPriceParams( specialExchangeEnum , hasDiscountByMarkup, 
                exchangeRateOnProduct, exchangeRates, article, contractor );

            return Discount.Create(discountRateForContractor).GenerateCustomerPrice(generateParams);
        }
    }
}
