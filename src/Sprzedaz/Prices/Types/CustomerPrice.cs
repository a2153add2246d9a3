/*
 * Represents the price a contractor pays and is created only through two factories. AsSpecial
 * marks a special price and leaves Discount null, while Create attaches the discount used and
 * leaves IsSpecial false.
 */
using SelroTro.MotoDB.Sprzedaz.Contractor;

namespace SelroTro.MotoDB.Sprzedaz.Prices.Types
{
    /// <summary>
    /// Cena kontrahenta
    /// </summary>
    public class CustomerPrice
    {
        public decimal Value { get; }
        public bool IsSpecial { get; }
        public Discount Discount { get; }

        private CustomerPrice( decimal value, bool isSpecial )
        {
            Value = value;
            IsSpecial = isSpecial;
        }

        private CustomerPrice( decimal value, Discount discount )
        {
            Value = value;
            Discount = discount;
        }

        public static CustomerPrice Create( decimal price, Discount discount ) => new CustomerPrice( price, discount );

        public static CustomerPrice AsSpecial( decimal price ) => new CustomerPrice( price , true );
    }
}
