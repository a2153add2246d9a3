/*
 * Builds an ArticleLocation for one article stock row. It loads the row by id, throws a
 * BusinessLogicException when none is found, and hands the row, the repositories and the skip flag
 * to the new object, which does the placing. A fresh object is made on each call, so each one
 * holds the stock row as read at its creation.
 */
using DalraRo.Depot.Definitions.Repositories;
using ProfiBiznesRynkowy.Depot.Definitions.Repositories;
using SelroTro.Ogolne.Abstractions.Uprawnienia;
using SelroTro.Ogolne.Exceptions;

namespace ProfiBiznesRynkowy.Depot.Factories
{
    /// <summary>Builds the placement of one article stock row (mag_id) on warehouse locations.</summary>
    public class ArticleLocationFactory
    {
        private readonly IArticleLocationRepository _articleLocationRepository;
        private readonly ICommissionStocksRepository _commissionStocksRepository;
        private readonly IPermissionCheckerFactory _permissionCheckerFactory;
        private readonly IArticleDepotRepository _articleDepotRepository;
        private readonly IGoodReceiptStocksRepository _goodReceiptStocksRepository;

        public ArticleLocationFactory(IArticleLocationRepository articleLocationRepository, ICommissionStocksRepository commissionStocksRepository,
            IPermissionCheckerFactory permissionCheckerFactory, IArticleDepotRepository articleDepotRepository, IGoodReceiptStocksRepository goodReceiptStocksRepository)
        {
            _articleLocationRepository = articleLocationRepository;
            _commissionStocksRepository = commissionStocksRepository;
            _permissionCheckerFactory = permissionCheckerFactory;
            _articleDepotRepository = articleDepotRepository;
            _goodReceiptStocksRepository = goodReceiptStocksRepository;
        }

        /// <param name="skipLocationQuantityLimitCheck">True places the whole quantity without comparing it with the stock from goods receipts.</param>
        public ArticleLocation Create(int articleDepotId, bool skipLocationQuantityLimitCheck)
        {
            var articleDepot = _articleDepotRepository.Query(articleDepotId);
            // Checked here because ArticleLocation reads DepotId and ArticleId from the row
            // without checking it for null.
            if (articleDepot == null)
                throw new BusinessLogicException($"Nie znaleziono danych magazynowych artykułu [{articleDepotId}].");
            // The skip flag is fixed for the life of the returned object; using the other mode
            // needs another Create call.
            return new ArticleLocation(articleDepot, _articleLocationRepository, _commissionStocksRepository, _goodReceiptStocksRepository, skipLocationQuantityLimitCheck);
        }
    }
}
