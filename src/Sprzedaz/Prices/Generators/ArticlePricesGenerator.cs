/*
 * Builds both prices of one article for one contractor. It loads the contractor's discount, the
 * base-currency rate, the FIFO price and any special price through the given connection, then
 * bundles them into contractor and article information for CustomerPriceGenerator. The retail
 * price is computed separately from the article's base sales price and the supplied rate tables,
 * and both results come back together as an ArticlePrice. Each call creates fresh service and
 * repository objects, so nothing is cached between articles.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Kontrahent.Repositories;
using SelroTro.MotoDB.Sprzedaz.Contractor;
using SelroTro.MotoDB.Sprzedaz.Exchange;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;

namespace SelroTro.MotoDB.Sprzedaz.Prices.Generators
{
    public class ArticlePricesGenerator
    {
        public ArticlePrice RecalculateArticlePrices( int contractorId, char ujemny_rabat, int contractorCurrencyId,
            int depotId, PgSqlConnection connection, ExchangeRates exchangeRates, ArticleDataRowMapped article )
        {
            var historyDictionary = new SVCeny();
            // The negative-discount method is chosen from the ujemny_rabat flag together with the
            // article's own negative-discount setting.
            var contractorInformation = new ContractorInformation(contractorId,
                SelroTro.Ogolne.Consts.NegativeDiscountCalculationMethod.GetMethod(ujemny_rabat, article.BasePriceNegativeDiscount),
                contractorCurrencyId );

            var isNegativeDiscountCalculatedByMarkup =
                new RabatRepo().ZwrocRabatUjemnyWgNarzutu( connection );
            var exchangeRateOfBaseCurrency =
                historyDictionary.ZwrocKursWaluty( article.BaseSalesCurrencyId, 'N', connection );
            
            var exchangeParams =
                new Params.ArticleExchangeParams( article.BaseSalesCurrencyId, article.BaseSalesPrice,
                    article.Prefix );
            var fifoPriceArticle =
                historyDictionary.ZwrocCeneFIFOArt( article.Id, depotId, connection );
            var specialPrice = new KontrahentRepozytorium( connection )
                .GetSpecialPrice( contractorInformation.ContractorId, article.Id );
            
            var articleInformation = new ArticleInformation( article.Id, article.DiscountGroupId, article.BasePrice, specialPrice,
                    fifoPriceArticle, article.Prefix, article.BaseSalesPrice, article.BaseSalesCurrencyId );

            // Besides the discount, this lookup fills specialExchange through the out parameter,
            // which is passed on as the special-exchange flag for the customer price.
            var rabatDlaKontrahenta = historyDictionary.ZwrocRabatKontrahenta( contractorInformation.ContractorId,
                articleInformation, out var specialExchange, connection );

            var customerPrice = new CustomerPriceGenerator().GeneratePrice( contractorInformation, articleInformation,
                isNegativeDiscountCalculatedByMarkup, exchangeRateOfBaseCurrency, rabatDlaKontrahenta,
                specialExchange, exchangeRates);

            // The retail price ignores the contractor's discount and special price; only the
            // contractor's currency affects it.
            var retailPrice = RetailPrice.From( exchangeParams, exchangeRates, contractorCurrencyId );

            return new ArticlePrice( retailPrice, customerPrice );
        }
    }
}
