/*
 * Maps currency ids to export rates and answers with 1 when no rate is stored, so an unknown
 * currency leaves amounts unchanged.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB.Sprzedaz.Exchange.Rates
{
    public class ExportExchangeRates
    {
        private readonly Dictionary<decimal, decimal> _dictionary;

        public ExportExchangeRates( Dictionary<decimal, decimal> dictionary )
        {
            _dictionary = dictionary;
        }

        /// <summary>
        /// Keys are decimals, so an int id coming from ExchangeRates is widened and matches a
        /// stored key with the same numeric value.
        /// </summary>
        public decimal ExchangeRateFor( decimal currencyId )
        {
            decimal exchangeRate;
            return !_dictionary.TryGetValue( currencyId, out exchangeRate ) ? 1 : exchangeRate;
        }
    }
}
