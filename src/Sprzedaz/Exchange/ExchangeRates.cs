/*
 * Gathers the three rate tables and the global currency id behind one object, so price code can
 * ask for export, retail or per-prefix product rates without knowing which table answers. Each
 * lookup follows its table's own rule, and every table yields 1 when it has no stored rate.
 */
using SelroTro.MotoDB.Sprzedaz.Exchange.Rates;

namespace SelroTro.MotoDB.Sprzedaz.Exchange
{
    public class ExchangeRates
    {
        public ExchangeRates( ProductPrefixRates productPrefixRates, ExportExchangeRates exportRates,
            RetailExchangeRates retailRates, int globalCurrencyId )
        {
            ProductPrefixRates = productPrefixRates;
            ExportRates = exportRates;
            RetailRates = retailRates;
            GlobalCurrencyId = globalCurrencyId;
        }

        private int GlobalCurrencyId { get; }
        private ProductPrefixRates ProductPrefixRates { get; }
        private ExportExchangeRates ExportRates { get; }
        private RetailExchangeRates RetailRates { get; }

        public decimal GetExportRateOf( int currencyId ) => ExportRates.ExchangeRateFor( currencyId );

        /// <summary>
        /// The global currency id is supplied here, so callers pass only the product's currency;
        /// when the two ids match, the product rate is 1.
        /// </summary>
        public decimal GetProductRateOf( string prefix, int productCurrencyId ) =>
            ProductPrefixRates.ExchangeRateFor( prefix, productCurrencyId, GlobalCurrencyId );

        public decimal GetRetailRateOf( int currencyId ) => RetailRates.ExchangeRateFor( currencyId );
    }
}
