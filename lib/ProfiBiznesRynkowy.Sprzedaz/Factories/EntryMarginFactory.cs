/*
 * Holds the repositories and calculator that all lines share, and passes them to a new EntryMargin
 * for each line id, so callers need only the id.
 */
using SelroTro.Ogolne.Abstractions.Dokumenty;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Sales;

namespace ProfiBiznesRynkowy.Sprzedaz.Factories
{
    /// <summary>Makes the margin handler of one line over the given repositories.</summary>
    public class EntryMarginFactory
    {
        private readonly IPurchasePriceRepository _purchasePrices;
        private readonly IEntryRepository _entries;
        private readonly MarginCalculator _calculator;

        public EntryMarginFactory(IPurchasePriceRepository purchasePrices, IEntryRepository entries, MarginCalculator calculator)
        {
            _purchasePrices = purchasePrices;
            _entries = entries;
            _calculator = calculator;
        }

        public EntryMargin Create(int entryId)
        {
            // Each call returns a new object, and all of them share the same repository and
            // calculator objects.
            return new EntryMargin(entryId, _purchasePrices, _entries, _calculator);
        }
    }
}
