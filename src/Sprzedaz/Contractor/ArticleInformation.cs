namespace SelroTro.MotoDB.Sprzedaz.Contractor
{
    /// <summary>
    /// Represents an article classification unit with all the prices
    /// </summary>
    public class ArticleInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArticleInformation"/> class.
        /// </summary>
        public ArticleInformation(decimal articleId, int discountGroupId, decimal basePrice,
           decimal specialPrice, decimal fifoPrice, string prefix, decimal baseSalesPrice, int baseSalesCurrencyId)
        {
            // Values are stored as given; nothing here checks that the prices agree with each
            // other.
            ArticleId = articleId;
            DiscountGroupId = discountGroupId;
            BasePrice = basePrice;
            SpecialPrice = specialPrice;
            FifoPrice = fifoPrice;
            Prefix = prefix;
            BaseSalesPrice = baseSalesPrice;
            BaseSalesCurrencyId = baseSalesCurrencyId;
        }

        /// <summary>
        /// Gets the article for which prices will be define.
        /// </summary>
        /// <value>
        /// The article.
        /// </value>
        public decimal ArticleId { get; }

        /// <summary>
        /// Gets the discount group identifier.
        /// </summary>
        /// <value>
        /// The discount group identifier.
        /// </value>
        public int DiscountGroupId { get; }

        /// <summary>
        /// Gets the prefix.
        /// </summary>
        /// <value>
        /// The prefix.
        /// </value>
        public string Prefix { get; }

        /// <summary>
        /// Gets the base price of the article.
        /// </summary>
        /// <value>
        /// The base price.
        /// </value>
        public decimal BasePrice { get; }

        /// <summary>
        /// Gets the price of the finished article to transport to the customer.
        /// </summary>
        /// <value>
        /// The special price.
        /// </value>
        public decimal SpecialPrice { get; }

        /// <summary>
        /// Gets the price of the article in first of first out model.
        /// </summary>
        /// <value>
        /// The fifo price.
        /// </value>
        public decimal FifoPrice { get; }

        /// <summary>
        /// Sales price in the currency of BaseSalesCurrencyId; the discount converts it to the
        /// contractor currency through RetailPrice.
        /// </summary>
        public decimal BaseSalesPrice { get; }

        /// <summary>
        /// Currency of BaseSalesPrice, not of BasePrice or FifoPrice.
        /// </summary>
        public int BaseSalesCurrencyId { get; }
    }
}
