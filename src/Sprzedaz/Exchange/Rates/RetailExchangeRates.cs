/*
 * Maps currency ids to retail rates; a currency with no stored rate gets 1, which leaves amounts
 * unchanged.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB.Sprzedaz.Exchange.Rates
{
    public class RetailExchangeRates
    {
        private readonly Dictionary<decimal, decimal> _dictionary;

        public RetailExchangeRates( Dictionary<decimal, decimal> dictionary )
        {
            _dictionary = dictionary;
        }

        public decimal ExchangeRateFor( int currencyId )
        {
            decimal exchangeRate;
            // The int id is widened to the decimal key type before the lookup.
            return !_dictionary.TryGetValue( currencyId, out exchangeRate ) ? 1 : exchangeRate;
        }
    }
}
