/*
 * Recomputes and stores one line's margin and markup. It reads the line's purchase price and its
 * sale price parameters, and turns the parameters into a net unit price after discount.
 * MarginCalculator then works out margin and markup from the two prices.
 */
using SelroTro.Ogolne.Abstractions.Dokumenty;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Sales;

namespace ProfiBiznesRynkowy.Sprzedaz
{
    /// <summary>Margin and markup of one line: its purchase price against its net unit selling price after discount, stored on the line.</summary>
    public class EntryMargin
    {
        private readonly int _entryId;
        private readonly IPurchasePriceRepository _purchasePrices;
        private readonly IEntryRepository _entries;
        private readonly MarginCalculator _calculator;

        public EntryMargin(int entryId, IPurchasePriceRepository purchasePrices, IEntryRepository entries, MarginCalculator calculator)
        {
            _entryId = entryId;
            _purchasePrices = purchasePrices;
            _entries = entries;
            _calculator = calculator;
        }

        public void RecalculateAndUpdateMargin()
        {
            var purchase = _purchasePrices.QueryEntryPurchasePrice(_entryId);
            // A new UnitSalesPriceCalculator is made on each call; it reads the same entry id as
            // the purchase price above.
            var sale = new UnitSalesPriceCalculator().CalculateNetWorthWithDiscount(_entries.QuerySalePriceParameters(_entryId));
            // Margin and markup come from the same purchase and sale pair and are written in one
            // update call.
            _entries.UpdateMarginAndMarkUp(_entryId, _calculator.CalculateMargin(purchase, sale), _calculator.CalculateMarkUp(purchase, sale));
        }
    }
}
