using System.Collections.Generic;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;

namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Rules
{
    /// <summary>Spreads a quantity over receipt lines in the given (oldest first) order, each up to its free quantity.</summary>
    public static class FifoRule
    {
        public static IEnumerable<KeyValuePair<int, decimal>> Distribute(IEnumerable<GoodReceiptEntryDto> entries, decimal quantity)
        {
            foreach (var entry in entries)
            {
                if (quantity <= 0) yield break;
                var take = entry.AvailableQuantity < quantity ? entry.AvailableQuantity : quantity;
                if (take <= 0) continue;
                quantity -= take;
                yield return new KeyValuePair<int, decimal>(entry.EntryId, take);
            }
        }
    }
}
