/*
 * Computes invoice line turnover from net price, quantity, exchange rate and discount, then
 * derives gross from net with the VAT rate. The correction calculator calls this method for the
 * post-correction values.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.DataTypes;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.GeneratorObrotow.Calculators
{
    public class InvoiceTurnoversCalculator : SaleDocumentTurnoversBaseCalculator
    {
        public InvoiceTurnoversCalculator(IMarginCalculator marginCalculator,
            IPurchaseWorthCalculator purchaseWorthCalculator) : base(marginCalculator, purchaseWorthCalculator)
        {
        }

        protected override TurnoverBasicInfo CalculateBasicInfo(TurnoverCalculationInput input, DatePeriod datePeriod)
        {
            // Net-first: gross is always derived from this result below.
            var netWorth = input.NetPrice * input.Quantity * input.ExchangeRate * input.DiscountPercent.FromDiscountPercent();

            // Articles of kind Regaly, or with prefix "REG", drop the discount factor when the
            // period ends on or before SVDBManager.DataSkontaREG.
            if (input.ArticleKind == ArticleKind.Regaly || input.ArticlePrefix == "REG")
            {
                // Only the period end is compared, so a period ending one day after that date
                // keeps the discount.
                if (datePeriod.To <= SVDBManager.DataSkontaREG)
                {
                    netWorth = input.NetPrice
                        * input.Quantity
                        * input.ExchangeRate;
                }
            }

            var grossWorth = netWorth.ToGrossWorth(input.VatRatePercent);

            // Quantity passes through unchanged.
            return new TurnoverBasicInfo(netWorth, grossWorth, input.Quantity, input.LitersCapacity);
        }
    }
}
