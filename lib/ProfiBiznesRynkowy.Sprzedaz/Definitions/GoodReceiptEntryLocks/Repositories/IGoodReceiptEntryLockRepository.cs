using System.Collections.Generic;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;

namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Repositories
{
    public interface IGoodReceiptEntryLockRepository
    {
        /// <summary>Locks still held by the line, optionally only those made by events of the given types.</summary>
        IEnumerable<GoodReceiptEntryLockDto> QueryActiveLocks(int lockSourceEntryId, IEnumerable<GoodReceiptEntryLockEventType> eventTypes = null);
    }
}
