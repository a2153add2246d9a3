using System;
using System.Linq;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Repositories;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Rules;

namespace ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services
{
    /// <summary>Locks receipt stock for a line: its quantity is spread over the article's receipt lines by FIFO, one lock event per receipt line.</summary>
    public class LockAcquireService
    {
        private readonly IGoodReceiptEntryLockEventRepository _events;
        private readonly IGoodReceiptEntryReposistory _entries;

        public LockAcquireService(IGoodReceiptEntryLockEventRepository events, IGoodReceiptEntryReposistory entries)
        {
            _events = events;
            _entries = entries;
        }

        /// <summary>Throws when the free receipt stock is smaller than the quantity.</summary>
        public void AcquireLock(LockSourceEntryDto source, GoodReceiptEntryLockEventType eventType)
        {
            var parts = FifoRule.Distribute(_entries.QueryGoodReceiptEntriesByFifo(source.ArticleId), source.Quantity).ToList();
            var locked = parts.Sum(p => p.Value);
            if (locked < source.Quantity)
                throw new InvalidOperationException($"Brak wolnego stanu na przyjęciach dla artykułu {source.ArticleId}: potrzeba {source.Quantity}, dostępne {locked}");
            foreach (var part in parts)
                _events.Add(new GoodReceiptEntryLockEventDto { EventType = eventType, LockSourceEntryId = source.EntryId, LockedGoodReceiptEntryId = part.Key, LockedQuantityDiff = part.Value });
        }
    }
}
