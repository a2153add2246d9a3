/*
 * Computes receipt line turnover gross-first. The discounted unit net price is grossed up with the
 * VAT rate, then scaled by quantity and exchange rate, and net worth is derived back from that
 * gross.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.DataTypes;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.GeneratorObrotow.Calculators
{
    public class ReceiptTurnoversCalculator : SaleDocumentTurnoversBaseCalculator
    {
        public ReceiptTurnoversCalculator(IMarginCalculator marginCalculator,
            IPurchaseWorthCalculator purchaseWorthCalculator) : base(marginCalculator, purchaseWorthCalculator)
        {
        }

        protected override TurnoverBasicInfo CalculateBasicInfo(TurnoverCalculationInput input, DatePeriod datePeriod)
        {
            // VAT is applied to the single discounted unit price before multiplying, so gross is
            // the per-unit gross times quantity and rate.
            var grossWorth = (input.NetPrice * input.DiscountPercent.FromDiscountPercent()).ToGrossWorth(input.VatRatePercent)
                * input.Quantity * input.ExchangeRate;

            // Net comes from gross, not from price times quantity.
            var netWorth = grossWorth.ToNetWorth(input.VatRatePercent);

            return new TurnoverBasicInfo(netWorth, grossWorth, input.Quantity, input.LitersCapacity);
        }
    }
}
