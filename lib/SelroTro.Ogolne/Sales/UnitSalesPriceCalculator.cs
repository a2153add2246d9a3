using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Dokument;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.Ogolne.Sales
{
    /// <summary>
    /// Net unit selling price of a line in the home currency. A line on a sales document that is not a draft
    /// takes that document's rate and discount; otherwise the warehouse document's rate and no discount.
    /// </summary>
    public class UnitSalesPriceCalculator
    {
        public decimal CalculateNetWorthWithoutDiscount(SalePriceParamsDto p)
        {
            return System.Math.Round(p.Price * Rate(p), 2, System.MidpointRounding.AwayFromZero);
        }

        public decimal CalculateNetWorthWithDiscount(SalePriceParamsDto p)
        {
            decimal discount = OnSalesDocument(p) ? p.Discount ?? 0 : 0;
            return System.Math.Round(p.Price * Rate(p) * (100 - discount) / 100, 2, System.MidpointRounding.AwayFromZero);
        }

        private static bool OnSalesDocument(SalePriceParamsDto p)
        {
            return !string.IsNullOrEmpty(p.SalesDocumentStatus) && p.SalesDocumentStatus != DocumentStatus.ROBOCZY.ToDbString();
        }

        private static decimal Rate(SalePriceParamsDto p)
        {
            return OnSalesDocument(p) && p.ExchengeRateFromSalesDoc.HasValue ? p.ExchengeRateFromSalesDoc.Value : p.ExchangeRateFromWarehouseDocument;
        }
    }
}
