using System.Collections.Generic;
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

        /// <summary>Releases in full (as Unlock events) every lock the line holds except the part made by events of the given kinds,
        /// e.g. a stocktake lock is released while the locks of sales documents stay.</summary>
        public void ReleaseLock(int lockSourceEntryId, params GoodReceiptEntryLockEventType[] keptTypes)
        {
            var kept = keptTypes.Length == 0 ? new List<GoodReceiptEntryLockDto>() : _locks.QueryActiveLocks(lockSourceEntryId, keptTypes).ToList();
            foreach (var l in _locks.QueryActiveLocks(lockSourceEntryId).ToList())
            {
                var q = l.LockedQuantity - kept.Where(k => k.LockedGoodReceiptEntryId == l.LockedGoodReceiptEntryId).Sum(k => k.LockedQuantity);
                if (q > 0) Release(l, q, GoodReceiptEntryLockEventType.Unlock);
            }
        }

        private void Release(GoodReceiptEntryLockDto l, decimal quantity, GoodReceiptEntryLockEventType eventType)
        {
            _events.Add(new GoodReceiptEntryLockEventDto { EventType = eventType, LockSourceEntryId = l.LockSourceEntryId, LockedGoodReceiptEntryId = l.LockedGoodReceiptEntryId, LockedQuantityDiff = -quantity });
        }
    }
}
