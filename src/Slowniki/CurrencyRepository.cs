/*
 * Loads the system's default currency, which is the row flagged both active and default. It raises
 * a configuration error when that row is missing, and the id-only method is built on the full
 * lookup.
 */
using Dapper;
using SelroTro.Ogolne.Abstractions.Slowniki;
using SelroTro.Ogolne.Dto.Slowniki;
using System.Configuration;
using System.Data;

namespace SelroTro.MotoDB.Slowniki
{
    public class CurrencyRepository : ICurrencyRepository
    {
        private readonly IDbConnection _dbConnection;

        public CurrencyRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public int QueryDefaultCurrencyId()
        {
            // Inherits the configuration exception from QueryDefaultCurrency when no default is
            // defined.
            return QueryDefaultCurrency().Id;
        }

        public CurrencyDto QueryDefaultCurrency()
        {
            const string sqlDefaultCurrency = @"select 
                w.nr_waluty as Id
, w.symbol as Symbol
                FROM s_waluta w
                where w.aktywna = 'T' AND w.domyslna ='T'";

            // QuerySingleOrDefault returns null for zero rows and throws if more than one active
            // default currency exists.
            var currency = _dbConnection.QuerySingleOrDefault<CurrencyDto>(sqlDefaultCurrency);
            if (currency == null)
                throw new ConfigurationErrorsException("Brak zdefiniowanej waluty domyślnej. Proszę zdefiniować walutę domyślna w Słowniki > Waluty");

            return currency;
        }
    }
}
