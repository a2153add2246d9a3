/*
 * Holds exchange rates keyed by article prefix and applies one to a product only when the
 * product's currency differs from the global currency.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB.Sprzedaz.Exchange.Rates
{
    public class ProductPrefixRates
    {
        private readonly Dictionary<string, decimal> _dictionary;

        public ProductPrefixRates( Dictionary<string, decimal> dictionary )
        {
            _dictionary = dictionary;
        }

        public decimal ExchangeRateFor( string prefix, int productCurrencyId, int globalCurrrencyId )
        {
            // Example: product currency 2, global currency 1 and a stored 4.3 for the prefix give
            // 4.3. Matching currencies give 1 even when the prefix has a rate, and an unknown
            // prefix also gives 1.
            if ( globalCurrrencyId != productCurrencyId )
            {
                decimal exchangeRate;
                return !_dictionary.TryGetValue( prefix , out exchangeRate ) ? 1 : exchangeRate;
            }

            return 1;
        }
    }
}
