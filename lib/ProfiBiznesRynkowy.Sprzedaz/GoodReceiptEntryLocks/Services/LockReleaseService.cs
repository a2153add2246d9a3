using System.Linq;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Repositories;

namespace ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services
{
    /// <summary>Releases locks held by a line by writing negative lock events.</summary>
    public class LockReleaseService : ILockReleaseService
    {
        private readonly IGoodReceiptEntryLockEventRepository _events;
        private readonly IGoodReceiptEntryLockRepository _locks;

        public LockReleaseService(IGoodReceiptEntryLockEventRepository events, IGoodReceiptEntryLockRepository locks)
        {
            _events = events;
            _locks = locks;
        }

        /// <summary>Releases up to the quantity, newest receipt first.</summary>
        public void ReleaseLock(int lockSourceEntryId, decimal quantity, GoodReceiptEntryLockEventType eventType)
        {
            foreach (var l in _locks.QueryActiveLocks(lockSourceEntryId).OrderByDescending(x => x.LockedGoodReceiptIssueDate).ThenByDescending(x => x.LockedGoodReceiptEntryId).ToList())
            {
                if (quantity <= 0) break;
                var q = l.LockedQuantity < quantity ? l.LockedQuantity : quantity;
                quantity -= q;
                Release(l, q, eventType);
            }
        }

        /// <summary>Releases in full every lock of the line made by events of lockedType, recording events of releaseType.</summary>
        public void ReleaseLock(int lockSourceEntryId, GoodReceiptEntryLockEventType lockedType, GoodReceiptEntryLockEventType releaseType)
        {
            foreach (var l in _locks.QueryActiveLocks(lockSourceEntryId, new[] { lockedType }).ToList())
                Release(l, l.LockedQuantity, releaseType);
        }

        private void Release(GoodReceiptEntryLockDto l, decimal quantity, GoodReceiptEntryLockEventType eventType)
        {
            _events.Add(new GoodReceiptEntryLockEventDto { EventType = eventType, LockSourceEntryId = l.LockSourceEntryId, LockedGoodReceiptEntryId = l.LockedGoodReceiptEntryId, LockedQuantityDiff = -quantity });
        }
    }
}
