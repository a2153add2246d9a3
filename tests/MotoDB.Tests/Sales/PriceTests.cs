using System.Collections.Generic;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Sprzedaz.Contractor;
using SelroTro.MotoDB.Sprzedaz.Exchange;
using SelroTro.MotoDB.Sprzedaz.Exchange.Rates;
using SelroTro.MotoDB.Sprzedaz.Prices.Generators;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Retail and customer price of an article: discount, negative discount (surcharge) and special price.</summary>
    public class PriceTests
    {
        [Fact]
        public void CustomerPriceFromDiscountSurchargeOrSpecialPrice()
        {
            Base();
            Exec(@"delete from rabat where kontr_id = 92001; delete from cennik_kontrahenta where kontr_id = 92001;
                   update magazyn set cena_zakupu_fifo = 50 where art_id = 92001 and nr_magazynu = 92;
                   insert into rabat(kontr_id, nr_grupy_rabatowej, rabat_procentowy, kurs_specjalny) values (92001, 92, 10, 'N')");
            // Base sales price 100 in currency 1; rate 1 everywhere; base price 80.
            var article = new ArticleDataRowMapped(92001, 92, "P92", 80m, 1, 100m, false);
            var rates = new ExchangeRates(new ProductPrefixRates(new Dictionary<string, decimal>()), new ExportExchangeRates(new Dictionary<decimal, decimal> { { 1, 1 } }),
                new RetailExchangeRates(new Dictionary<decimal, decimal> { { 1, 1 } }), 1);
            var gen = new ArticlePricesGenerator();
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                var p = gen.RecalculateArticlePrices(92001, 'N', 1, 92, c, rates, article);
                Assert.Equal(100m, p.RetailPrice.Value);
                Assert.Equal(90m, p.CustomerPrice.Value);
                // A negative discount (not by markup) divides a start price by 0.9: the purchase (FIFO) price 50 by default, the base price 80 for 'B'.
                Exec("update rabat set rabat_procentowy = -10 where kontr_id = 92001");
                Assert.Equal(55.56m, gen.RecalculateArticlePrices(92001, 'N', 1, 92, c, rates, article).CustomerPrice.Value);
                Assert.Equal(88.89m, gen.RecalculateArticlePrices(92001, 'B', 1, 92, c, rates, article).CustomerPrice.Value);
                // A special price valid today wins over every discount rule.
                Exec("insert into cennik_kontrahenta(kontr_id, art_id, cena, data_od, data_do) values (92001, 92001, 42, current_date - 1, current_date + 1)");
                Assert.Equal(42m, gen.RecalculateArticlePrices(92001, 'N', 1, 92, c, rates, article).CustomerPrice.Value);
            }
        }
    }
}
