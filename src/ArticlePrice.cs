/*
 * Pairs a retail price with a customer price for one article; both are set once in the constructor
 * and are read-only afterwards.
 */
using SelroTro.MotoDB.Sprzedaz.Prices.Types;

namespace SelroTro.MotoDB
{
    public class ArticlePrice
    {
        public ArticlePrice(RetailPrice retailPrice, CustomerPrice customerPrice)
        {
            RetailPrice = retailPrice;
            CustomerPrice = customerPrice;
        }

        public RetailPrice RetailPrice {get;}
        public CustomerPrice CustomerPrice { get; }
    }
}
