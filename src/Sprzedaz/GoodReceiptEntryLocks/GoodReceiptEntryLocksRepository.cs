/*
 * Records and reads the locks that sales entries place on goods-receipt entries, kept as an event
 * log in pozycja_blokada_zdarzenie rather than as a stored current amount. Add appends one event
 * carrying a quantity change and the current user. QueryActiveLocks sums those changes for each
 * pair of locking and locked entries, so a lock's size is always derived from the whole history.
 * Both methods use the one injected connection.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Repositories;
using GreEventType = ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto.GoodReceiptEntryLockEventType;

namespace SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks
{
    public class GoodReceiptEntryLocksRepository : IGoodReceiptEntryLockEventRepository , IGoodReceiptEntryLockRepository
    {
        private readonly SelroTro.Ogolne.Abstractions.Uzytkownik.ICurrentUserProvider _currentUserProvider;
        private readonly System.Data.IDbConnection _dbConnection;

        public GoodReceiptEntryLocksRepository( SelroTro.Ogolne.Abstractions.Uzytkownik.ICurrentUserProvider currentUserProvider , System.Data.IDbConnection dbConnection)
        {
            _currentUserProvider = currentUserProvider;
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Every call inserts a new row and nothing is updated, so any change to a lock must be
        /// written as a further event whose quantity change offsets earlier ones. The user id is
        /// read from the provider at call time.
        /// </summary>
        public void Add( GoodReceiptEntryLockEventDto @event )
        {
            _dbConnection.Execute(
            @"INSERT INTO pozycja_blokada_zdarzenie (poz_blokujaca_id, poz_blokowana_id, blokada_zmiana, typ_zdarzenia, uzyt_id)
VALUES (:lockSourceEntryId, :lockedGoodReceiptEntryId, :lockedQuantityDiff, :eventType, :userId)",
            new
            {
                lockSourceEntryId = @event.LockSourceEntryId,
                lockedGoodReceiptEntryId = @event.LockedGoodReceiptEntryId,
                lockedQuantityDiff = @event.LockedQuantityDiff,
                eventType = @event.EventType,
                userId = _currentUserProvider.CurrentUserId
            } );
        }

        /// <summary>
        /// Returns the locks held by one source entry, optionally limited to the given event types;
        /// passing null means all types.
        /// </summary>
        public IEnumerable<GoodReceiptEntryLockDto> QueryActiveLocks ( int lockSourceEntryId , IEnumerable<GreEventType> eventTypes = null )
        {
            // The flag and the placeholder array work together. With no filter the flag is 0, so
            // the IN test is skipped, and the one-element array of 0 keeps the expanded IN list
            // from being empty.
            var queryByEventTypes = eventTypes != null ? 1 : 0;
            var eventTypeValues = ( eventTypes == null
                ? null
                : eventTypes.Select( x => (int)x ).ToArray() ) ?? new int[1];
            // Groups by source entry, locked entry and the locked receipt's issue date, and keeps
            // only groups whose summed change is above zero. Example: events of +5 and -2 leave an
            // active lock of 3, while +5 and -5 sum to 0 and the pair is dropped. The inner joins
            // drop events whose locked entry has no document row.
            var sql =
                @"SELECT 
 pbz.poz_blokowana_id AS LockedGoodReceiptEntryId
,pbz.poz_blokujaca_id AS LockSourceEntryId
,dm.data_wystawienia AS LockedGoodReceiptIssueDate
,SUM(blokada_zmiana) AS LockedQuantity
FROM pozycja_blokada_zdarzenie pbz
JOIN pozycja p ON pbz.poz_blokowana_id = p.poz_id
JOIN dokument_mag dm ON p.dokmag_id = dm.dokmag_id
WHERE poz_blokujaca_id = :lockSourceEntryId
AND (:queryByEventTypes = 0 OR typ_zdarzenia in :eventTypes)
GROUP BY pbz.poz_blokujaca_id, pbz.poz_blokowana_id, dm.data_wystawienia
HAVING SUM(blokada_zmiana) > 0";
            return _dbConnection.Query<GoodReceiptEntryLockDto>( sql , new { lockSourceEntryId = lockSourceEntryId , queryByEventTypes = queryByEventTypes , eventTypes = eventTypeValues } );
        }
    }
}
