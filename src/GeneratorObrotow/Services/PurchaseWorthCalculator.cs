/*
 * Works out the purchase-side worth of a turnover entry from its article kind. Physical services
 * take their value from the entry's own net worth, while goods-like kinds read a purchase price
 * from the repository. Calculate returns a total for the entry's quantity, and
 * CalculatePositionPrice returns the price as the repository gives it.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Consts;
using System;

namespace SelroTro.MotoDB.GeneratorObrotow.Services
{
    public class PurchaseWorthCalculator : IPurchaseWorthCalculator
    {
        private readonly IPurchasePriceRepository _purchasePriceRepository;

        public PurchaseWorthCalculator(IPurchasePriceRepository purchasePriceRepository)
        {
            _purchasePriceRepository = purchasePriceRepository;
        }

        /// <summary>
        /// For TypUslugaFiz with marginOnService false, the whole net worth counts as purchase
        /// worth, so the margin is zero; with true, the purchase worth is zero, so the whole net
        /// worth is margin.
        /// </summary>
        public decimal Calculate(int entryId, ArticleKind articleKind, TurnoverBasicInfo basicInfo, bool marginOnService)
        {
            switch (articleKind)
            {
                case ArticleKind.TypUslugaFiz:
                    return marginOnService == false ? basicInfo.NetWorth : decimal.Zero;
                case ArticleKind.TypTowar:
                case ArticleKind.TypSkladak:
                case ArticleKind.TypUslugaSkonsolid:
                case ArticleKind.TypOpusSkonsolid:
                    // The entry price is a unit price multiplied by quantity; for example, 12.50 ×
                    // 4 gives 50.00.
                    var purchasePrice = _purchasePriceRepository.QueryEntryPurchasePrice(entryId);
                    return CalculateWorth(purchasePrice, basicInfo.Quantity);
                default:
                    // Any article kind not listed above is rejected instead of being valued as
                    // zero.
                    throw new ArgumentOutOfRangeException(nameof(articleKind), articleKind, null);
            }
        }

        /// <summary>
        /// Uses the same service rule as Calculate, but for goods-like kinds it returns the
        /// repository's position price without multiplying it by quantity.
        /// </summary>
        public decimal CalculatePositionPrice(int entryId, ArticleKind articleKind, TurnoverBasicInfo basicInfo, bool marginOnService)
        {
            switch (articleKind)
            {
                case ArticleKind.TypUslugaFiz:
                    return marginOnService == false ? basicInfo.NetWorth : decimal.Zero;
                case ArticleKind.TypTowar:
                case ArticleKind.TypSkladak:
                case ArticleKind.TypUslugaSkonsolid:
                case ArticleKind.TypOpusSkonsolid:
                    var purchasePrice = _purchasePriceRepository.QueryPositionPurchasePrice(entryId);
                    return purchasePrice;
                default:
                    throw new ArgumentOutOfRangeException(nameof(articleKind), articleKind, null);
            }
        }

        /// <summary>
        /// Plain decimal multiplication with no rounding; a zero quantity gives zero.
        /// </summary>
        private decimal CalculateWorth(decimal purchasePrice, decimal quantity)
        {
            return purchasePrice * quantity;
        }
    }
}
