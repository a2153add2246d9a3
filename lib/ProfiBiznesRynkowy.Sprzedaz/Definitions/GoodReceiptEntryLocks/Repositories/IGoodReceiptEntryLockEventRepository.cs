/*
 * Contract for storing one signed lock event; a line's locked quantity is the sum of such events.
 */
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;

namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Repositories
{
    public interface IGoodReceiptEntryLockEventRepository
    {
        void Add(GoodReceiptEntryLockEventDto @event);
    }
}
