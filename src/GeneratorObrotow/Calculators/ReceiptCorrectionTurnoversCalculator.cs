/*
 * Computes receipt correction turnover as the difference between the receipt value before
 * correction and the value after it. The after value is taken from ReceiptTurnoversCalculator. The
 * difference is taken on gross amounts and net is derived from it, matching the gross-first
 * receipt calculation.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.DataTypes;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.GeneratorObrotow.Calculators
{
    public class ReceiptCorrectionTurnoversCalculator : ReceiptTurnoversCalculator
    {
        public ReceiptCorrectionTurnoversCalculator(IMarginCalculator marginCalculator,
            IPurchaseWorthCalculator purchaseWorthCalculator) : base(marginCalculator, purchaseWorthCalculator)
        {
        }

        protected override TurnoverBasicInfo CalculateBasicInfo(TurnoverCalculationInput input, DatePeriod datePeriod)
        {
            var baseNet = base.CalculateBasicInfo(input, datePeriod);

            // The before-correction value uses the same rate and discount factors as the base, but
            // is built from the pre-correction price and quantity.
            var priceBeforeCorrection = input.NetPriceBeforeCorrection * input.QuantityBeforeCorrection * input.ExchangeRate * input.DiscountPercent.FromDiscountPercent();

            var correctionQuantity = input.QuantityBeforeCorrection - input.Quantity;

            // Difference in gross, e.g. 123 before minus 98.40 after gives 24.60. Net is then
            // derived from that gross difference.
            var grossWorth = priceBeforeCorrection.ToGrossWorth(input.VatRatePercent) - baseNet.GrossWorth;

            var netWorth = grossWorth.ToNetWorth(input.VatRatePercent);

            return new TurnoverBasicInfo(netWorth, grossWorth, correctionQuantity, input.LitersCapacity);
        }

        protected override decimal CalculatePurchaseWorth(TurnoverCalculationInput input, TurnoverBasicInfo basicInfo)
            => PurchaseWorthCalculator.Calculate(input.CorrectedEntryId, input.ArticleKind, basicInfo, false);
    }
}
