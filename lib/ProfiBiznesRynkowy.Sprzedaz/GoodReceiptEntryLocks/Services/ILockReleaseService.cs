using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;

namespace ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services
{
    public interface ILockReleaseService
    {
        /// <summary>Releases up to the quantity locked by the line, recording events of the given type.</summary>
        void ReleaseLock(int lockSourceEntryId, decimal quantity, GoodReceiptEntryLockEventType eventType);
    }
}
