/*
 * Holds the three article values needed to convert a retail price: the base sales currency, the
 * base sales price, and the prefix used for the product rate lookup.
 */
namespace SelroTro.MotoDB.Sprzedaz.Prices.Params
{
    public class ArticleExchangeParams
    {
        public ArticleExchangeParams( int baseSalesCurrencyId , decimal baseSalesPrice , string prefix )
        {
            BaseSalesCurrencyId = baseSalesCurrencyId;
            BaseSalesPrice = baseSalesPrice;
            Prefix = prefix;
        }

        public int BaseSalesCurrencyId { get; }
        public decimal BaseSalesPrice { get; }
        public string Prefix { get; }
    }
}
