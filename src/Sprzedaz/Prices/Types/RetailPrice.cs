/*
 * Converts an article's base sales price into a PLN value and into the contractor's currency, with
 * both values rounded to two decimals.
 */
using SelroTro.MotoDB.Sprzedaz.Exchange;
using SelroTro.MotoDB.Sprzedaz.Prices.Params;

namespace SelroTro.MotoDB.Sprzedaz.Prices.Types
{
    /// <summary>
    /// Cena detaliczna
    /// </summary>
    public class RetailPrice
    {
        public decimal Value { get; }
        public decimal ValueInPLN { get; }

        private RetailPrice( decimal value, decimal valueInPln )
        {
            Value = decimal.Round( value, 2 );
            ValueInPLN = decimal.Round( valueInPln, 2 );
        }

        /// <summary>
        /// The PLN value is price × product rate × retail rate, and dividing it by the export rate
        /// of the contractor's currency gives Value. Example: 100 with product rate 1 and retail
        /// rate 4.5 gives 450 PLN, and an export rate of 4.5 gives 100. Rounding happens in the
        /// constructor, after the division, using decimal.Round's default banker's rounding.
        /// </summary>
        public static RetailPrice From( ArticleExchangeParams article, ExchangeRates exchangeRates  , int contractorCurrencyId )
        {
            var priceInPln = article.BaseSalesPrice * 
                    exchangeRates.GetProductRateOf( article.Prefix, article.BaseSalesCurrencyId ) * 
                    exchangeRates.GetRetailRateOf( article.BaseSalesCurrencyId );
            
            return new RetailPrice( priceInPln / exchangeRates.GetExportRateOf( contractorCurrencyId ), priceInPln );
        }
    }
}
