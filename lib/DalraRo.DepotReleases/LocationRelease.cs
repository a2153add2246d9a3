using System;
using SelroTro.Ogolne.Abstractions.Depot;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Exceptions;
using SelroTro.Ogolne.Extensions;

namespace DalraRo.DepotReleases
{
    /// <summary>
    /// Releases a goods-issue line with a scanner. A line tied to a commission delivery is released
    /// against its quantity left for commission locations, any other line against its regular quantity;
    /// at most that quantity is released.
    /// </summary>
    public class LocationRelease
    {
        private readonly int _entryId;
        private readonly IDepotReleaseRepository _repository;

        public LocationRelease(int entryId, IDepotReleaseRepository repository)
        {
            _entryId = entryId;
            _repository = repository;
        }

        /// <summary>Returns the quantity released.</summary>
        public decimal Release(decimal quantity, int articleDepotId, int locationId)
        {
            if (quantity <= 0)
                throw new BusinessLogicException("Ilość do wydania musi być większa od zera.");

            var commission = (_repository.QuerySelectedDeliveryDocumentType(_entryId) ?? "").Is(DocumentType.BOR_KOMISOWY);
            var available = commission
                ? _repository.QueryAvailableCommissionQuantityToRelease(_entryId)
                : _repository.QueryAvailableRegularQuantityToRelease(_entryId);
            if (available <= 0)
                throw new BusinessLogicException("Brak ilości do wydania dla pozycji.");

            var toRelease = Math.Min(quantity, available);
            _repository.ReleaseUsingScanner(_entryId, toRelease, articleDepotId, locationId);
            return toRelease;
        }
    }
}
