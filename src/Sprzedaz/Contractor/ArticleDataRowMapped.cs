using System.Data;

namespace SelroTro.MotoDB.Sprzedaz.Contractor
{
    /// <summary>
    /// Represents rowe data which describes an article. 
    /// And maps data from a data row to object instance.
    /// </summary>
    public class ArticleDataRowMapped
    {
        /// <summary>
        /// Used when the row has no discount group, so every article maps to some group.
        /// </summary>
        private const int DEFAULT_DISCOUNT_GROUP = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArticleDataRowMapped"/> class.
        /// </summary>
        /// <param name="dr">Data row which maps to article data.</param>
        public ArticleDataRowMapped(DataRow dr)
        {
            Id = (int)dr["art_id"];
            // A database null falls back to the default group instead of failing the int cast.
            DiscountGroupId = dr.IsNull("nr_grupy_rabatowej") ? DEFAULT_DISCOUNT_GROUP : (int)dr["nr_grupy_rabatowej"];
            BaseSalesCurrencyId = (int)dr["nr_waluty_zbytu"];
            Prefix = dr["prefiks"].ToString();
            BasePrice = (decimal)dr["cena_bazowa"];
            BaseSalesPrice = (decimal)dr["podstawowa_cena_zbytu"];
            // Only the exact value "T" sets the flag; any other value, or null, gives false.
            BasePriceNegativeDiscount = dr["narzut_cena_bazowa"].ToString() == "T";
        }

        /// <summary>
        /// Builds the same data without a data row; arguments are stored as given, with no
        /// defaulting.
        /// </summary>
        public ArticleDataRowMapped(int id, int discountGroupId, string prefix, decimal basePrice, int baseSalesCurrencyId,
            decimal baseSalesPrice, bool basePriceNegativeDiscount)
        {
            Id = id;
            DiscountGroupId = discountGroupId;
            Prefix = prefix;
            BasePriceNegativeDiscount = basePriceNegativeDiscount;
            BasePrice = basePrice;
            BaseSalesCurrencyId = baseSalesCurrencyId;
            BaseSalesPrice = baseSalesPrice;
        }

        /// <summary>
        /// Gets the identifier of the article.
        /// </summary>
        /// <value>
        /// The identifier of the article.
        /// </value>
        public int Id { get; }

        /// <summary>
        /// Gets the identifier of the discount group.
        /// </summary>
        /// <value>
        /// The identifier of the discount group.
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
        /// Gets a value indicating whether [base price negative discount].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [base price negative discount]; otherwise, <c>false</c>.
        /// </value>
        public bool BasePriceNegativeDiscount { get; set; }

        /// <summary>
        /// Gets the base price.
        /// </summary>
        /// <value>
        /// The base price.
        /// </value>
        public decimal BasePrice { get; }

        /// <summary>
        /// Gets the identifier of the base sales currency.
        /// </summary>
        /// <value>
        /// The identifier of the base sales currency.
        /// </value>
        public int BaseSalesCurrencyId { get; }

        /// <summary>
        /// Gets the base sales price.
        /// </summary>
        /// <value>
        /// The base sales price.
        /// </value>
        public decimal BaseSalesPrice { get; }
    }
}
