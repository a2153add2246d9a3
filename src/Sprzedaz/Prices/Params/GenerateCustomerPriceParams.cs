/*
 * Bundles every input of the discount-based customer price calculation into one read-only object,
 * so Discount.GenerateCustomerPrice takes a single argument.
 */
using SelroTro.MotoDB.Sprzedaz.Contractor;
using SelroTro.MotoDB.Sprzedaz.Exchange;

namespace SelroTro.MotoDB.Sprzedaz.Prices.Params
{
    public class GenerateCustomerPriceParams
    {
        /// <summary>
        /// The first argument is the char filled as specialExchange by the contractor discount
        /// lookup; its values are not interpreted here. The constructor's argument order differs
        /// from the order of the properties.
        /// </summary>
        public GenerateCustomerPriceParams( char hasCalculatedBySpecialExchange ,
            bool hasCalculateByMarkup , decimal exchangeRateOfBaseCurrency , ExchangeRates exchangeRates ,
            ArticleInformation article , ContractorInformation contractor )
        {
            ExchangeRates = exchangeRates;
            HasCalculatedBySpecialExchange = hasCalculatedBySpecialExchange;
            HasCalculateByMarkup = hasCalculateByMarkup;
            ExchangeRateOfBaseCurrency = exchangeRateOfBaseCurrency;
            Article = article;
            Contractor = contractor;
        }

        public char HasCalculatedBySpecialExchange { get; }
        public bool HasCalculateByMarkup { get; }

        /// <summary>
        /// Filled from exchangeRateOnProduct in CustomerPriceGenerator, which
        /// ArticlePricesGenerator reads as the rate of the article's base sales currency.
        /// </summary>
        public decimal ExchangeRateOfBaseCurrency { get; }

        public ContractorInformation Contractor { get; }
        public ArticleInformation Article { get; }
        public ExchangeRates ExchangeRates { get; }
    }
}
