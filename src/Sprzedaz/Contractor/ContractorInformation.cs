using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.Sprzedaz.Contractor
{
    /// <summary>
    /// stores information about contractor which are required to define a contractor price.
    /// </summary>
    /// <seealso cref="SVKontrahent" />
    public class ContractorInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContractorInformation" /> class.
        /// </summary>
        /// <param name="contractorId">The contractor identifier.</param>
        /// <param name="negativeDiscountMethodCalculation">The negative calculation method by which the price will be calculated.</param>
        /// <param name="currencyId">The currency identifier.</param>
        public ContractorInformation(int contractorId, CalculationMethodNegativeDiscount negativeDiscountMethodCalculation, int currencyId)
        {
            // The method chooses which article price a negative discount starts from in Discount.
            ContractorId = contractorId;
            NegativeDiscountMethodCalculation = negativeDiscountMethodCalculation;
            // Target currency; the article prices are divided by this currency's export rate.
            CurrencyId = currencyId;
        }

        /// <summary>
        /// Gets the contractor identifier.
        /// </summary>
        /// <value>
        /// The contractor identifier.
        /// </value>
        public int ContractorId { get; }

        /// <summary>
        /// Gets the negative calculation method which define how the negative discount will be sum up.
        /// </summary>
        /// <value>
        /// The negative calculation method by which the price will be calculated.
        /// </value>
        public CalculationMethodNegativeDiscount NegativeDiscountMethodCalculation { get; }

        /// <summary>
        /// Gets the currency identifier.
        /// </summary>
        /// <value>
        /// The currency identifier.
        /// </value>
        public int CurrencyId { get; }
    }
}
