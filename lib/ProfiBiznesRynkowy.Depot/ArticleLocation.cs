/*
 * Puts part or all of a quantity of one article stock row onto a warehouse location and returns
 * the remainder, which the caller must place elsewhere. The factory supplies the stock row and the
 * repositories. Each AssignLocation call re-reads the row's current locations and, unless the skip
 * flag is set, caps the quantity by the free stock of the destination's kind. It then either
 * creates a location record or adds to the existing one, writing a history entry after each save.
 */
using System;
using System.Linq;
using DalraRo.Depot.Definitions.Dto;
using DalraRo.Depot.Definitions.Repositories;
using ProfiBiznesRynkowy.Depot.Definitions.Dto;
using ProfiBiznesRynkowy.Depot.Extensions;
using SelroTro.Ogolne.Exceptions;

namespace ProfiBiznesRynkowy.Depot
{
    /// <summary>
    /// Places quantities of one article stock row on locations. Without the skip flag a location kind
    /// (commission or regular) takes at most the stock of that kind still on hand from goods receipts,
    /// less what already lies on locations of that kind.
    /// </summary>
    public class ArticleLocation
    {
        private readonly ArticleDepotDto _articleDepot;
        private readonly IArticleLocationRepository _articleLocationRepository;
        private readonly ICommissionStocksRepository _commissionStocksRepository;
        private readonly IGoodReceiptStocksRepository _goodReceiptStocksRepository;
        private readonly bool _skipLocationQuantityLimitCheck;

        public ArticleLocation(ArticleDepotDto articleDepot, IArticleLocationRepository articleLocationRepository, ICommissionStocksRepository commissionStocksRepository,
            IGoodReceiptStocksRepository goodReceiptStocksRepository, bool skipLocationQuantityLimitCheck)
        {
            _articleDepot = articleDepot;
            _articleLocationRepository = articleLocationRepository;
            _commissionStocksRepository = commissionStocksRepository;
            _goodReceiptStocksRepository = goodReceiptStocksRepository;
            _skipLocationQuantityLimitCheck = skipLocationQuantityLimitCheck;
        }

        /// <summary>Puts the quantity on the destination and returns the part that could not be placed.</summary>
        public decimal AssignLocation(DepotLocationDto destination, decimal quantity, int userId, int? sourceLocationId = null)
        {
            if (destination == null)
                throw new BusinessLogicException("Nie znaleziono lokalizacji docelowej.");
            if (quantity <= 0)
                throw new BusinessLogicException("Ilość do umieszczenia na lokalizacji musi być większa od zera.");
            if (destination.DepotId != _articleDepot.DepotId)
                throw new BusinessLogicException($"Lokalizacja [{destination.Name}] nie należy do magazynu {_articleDepot.DepotId}.");

            // A null result counts as no locations, which also makes a newly created location the
            // default.
            var locations = _articleLocationRepository.Query(_articleDepot.Id) ?? new ArticleDepotLocationDto[0];
            var toPlace = quantity;
            if (!_skipLocationQuantityLimitCheck)
            {
                // Commission and temporary-commission locations draw on commission stock; all
                // others draw on regular stock from goods receipts.
                var commission = destination.IsCommissionOnly();
                var stock = commission
                    ? _commissionStocksRepository.QueryAvailableCommissionStock(_articleDepot.ArticleId, _articleDepot.DepotId)
                    : _goodReceiptStocksRepository.QueryAvailableRegularStock(_articleDepot.ArticleId, _articleDepot.DepotId);
                // Only locations of the destination's kind count. A row whose DepotLocation is
                // null counts as regular, since IsCommissionOnly returns false for null.
                var placed = locations.Where(l => l.DepotLocation.IsCommissionOnly() == commission).Sum(l => l.Quantity);
                // Example: stock 10, already placed 7, quantity asked 5. The free amount is 3, so
                // 3 go on the location and 2 are returned. If placed exceeds stock, Max keeps the
                // free amount at 0.
                toPlace = Math.Min(quantity, Math.Max(0, stock - placed));
                // With nothing free, the whole quantity comes back and nothing is saved.
                if (toPlace <= 0)
                    return quantity;
            }

            var existing = locations.FirstOrDefault(l => l.DepotLocation != null && l.DepotLocation.Id == destination.Id);
            if (existing == null)
            {
                var created = new ArticleDepotLocationDto
                {
                    ArticleId = _articleDepot.ArticleId,
                    ArticleDepotId = _articleDepot.Id,
                    Quantity = toPlace,
                    IsDefault = locations.Length == 0,
                    DepotLocation = destination
                };
                _articleLocationRepository.SaveLocation(created);
                _articleLocationRepository.SaveNewLocationHistory(created, userId, sourceLocationId);
            }
            else
            {
                var previous = existing.Quantity;
                // The history call gets the quantity from before the addition.
                existing.Quantity = previous + toPlace;
                _articleLocationRepository.SaveLocation(existing);
                _articleLocationRepository.SaveLocationStateToHistory(existing, userId, previous);
            }
            // This is zero when everything was placed, which is always the case when the skip flag
            // is set.
            return quantity - toPlace;
        }
    }
}
