/*
 * Forms the shared pipeline for sale-document calculators. A subclass supplies net, gross,
 * quantity and liters through CalculateBasicInfo. Purchase worth comes from the injected
 * IPurchaseWorthCalculator unless a subclass overrides CalculatePurchaseWorth. IMarginCalculator
 * then computes the margin from both, with the article prefix deciding how the line is treated.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.DataTypes;

namespace SelroTro.MotoDB.GeneratorObrotow.Calculators {
    public abstract class SaleDocumentTurnoversBaseCalculator : ITurnoversCalculator {
        readonly IMarginCalculator _marginCalculator;

        protected readonly IPurchaseWorthCalculator PurchaseWorthCalculator;

        protected SaleDocumentTurnoversBaseCalculator(IMarginCalculator marginCalculator, IPurchaseWorthCalculator purchaseWorthCalculator) {
            _marginCalculator = marginCalculator;
            PurchaseWorthCalculator = purchaseWorthCalculator;
        }

        public TurnoverCalculationOutput Calculate(TurnoverCalculationInput input, DatePeriod datePeriod) {
            var basicInfo = CalculateBasicInfo(input, datePeriod);
            var purchaseWorth = CalculatePurchaseWorth(input, basicInfo);
            var stareRegeneracja = 0.00m;
            // With NetWorth 100 and purchase worth 60, a REG prefix makes stareRegeneracja 100 and
            // the margin 100 - 60 - 100 = -60; USL gives 100; any other prefix gives 40. Both
            // prefix comparisons are case-sensitive.
            if (input.ArticlePrefix=="REG") {
                stareRegeneracja = basicInfo.NetWorth;
            }
            var isService = false;
            if (input.ArticlePrefix == "USL")
            {
                isService = true;
            }
            var margin = _marginCalculator.Calculate(basicInfo.NetWorth, purchaseWorth, stareRegeneracja,isService);
            return new TurnoverCalculationOutput(basicInfo.NetWorth, basicInfo.GrossWorth, margin, basicInfo.Quantity, basicInfo.LitersCapacity);
        }

        protected abstract TurnoverBasicInfo CalculateBasicInfo(TurnoverCalculationInput input, DatePeriod datePeriod);

        protected virtual decimal CalculatePurchaseWorth(TurnoverCalculationInput input, TurnoverBasicInfo basicInfo) {
            return PurchaseWorthCalculator.Calculate(input.EntryId, input.ArticleKind, basicInfo, false);
        }
    }
}
