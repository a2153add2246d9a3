/*
 * Computes turnover for an invoice correction line as the difference between the line before
 * correction and after it. The invoice calculation supplies the corrected values. Net worth is
 * derived first and gross follows from it, and purchase worth is looked up against the corrected
 * entry.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.DataTypes;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.GeneratorObrotow.Calculators
{
    public class InvoiceCorrectionTurnoversCalculator : InvoiceTurnoversCalculator
    {
        public InvoiceCorrectionTurnoversCalculator(IMarginCalculator marginCalculator,
            IPurchaseWorthCalculator purchaseWorthCalculator) : base(marginCalculator, purchaseWorthCalculator)
        {
        }

        protected override TurnoverBasicInfo CalculateBasicInfo(TurnoverCalculationInput input, DatePeriod datePeriod)
        {
            // The base result holds the post-correction values, including the REG date rule
            // applied by InvoiceTurnoversCalculator.
            var baseNet = base.CalculateBasicInfo(input, datePeriod);

            var netPriceBeforeCorrection = input.NetPriceBeforeCorrection
                * input.QuantityBeforeCorrection
                * input.ExchangeRate
                * input.DiscountPercent.FromDiscountPercent();

            // Positive when the correction lowers quantity, e.g. 10 before and 8 after gives 2.
            var correctionQuantity = input.QuantityBeforeCorrection - input.Quantity;

            // Example ignoring rate and discount: 10 × 5 = 50 before and 8 × 5 = 40 after, so
            // netWorth is 10.
            var netWorth = netPriceBeforeCorrection - baseNet.NetWorth;

            var grossWorth = netWorth.ToGrossWorth(input.VatRatePercent);

            return new TurnoverBasicInfo(netWorth, grossWorth, correctionQuantity, input.LitersCapacity);
        }

        protected override decimal CalculatePurchaseWorth(TurnoverCalculationInput input, TurnoverBasicInfo basicInfo)
            => PurchaseWorthCalculator.Calculate(input.CorrectedEntryId, input.ArticleKind, basicInfo, false);
    }
}
