/*
 * Declares how an article's location rows are read and how a location and its history records are
 * written.
 */
using DalraRo.Depot.Definitions.Dto;

namespace DalraRo.Depot.Definitions.Repositories
{
    public interface IArticleLocationRepository
    {
        ArticleDepotLocationDto[] Query(int articleDepotId);
        void SaveLocation(ArticleDepotLocationDto articleDepotLocation);
        /// <summary>
        /// sourceLocationId may be left out, and is then null.
        /// </summary>
        void SaveNewLocationHistory(ArticleDepotLocationDto articleDepotLocation, int userId, int? sourceLocationId = null);
        /// <summary>
        /// Takes the quantity from before the change, next to the row's own Quantity.
        /// </summary>
        void SaveLocationStateToHistory(ArticleDepotLocationDto articleDepotLocation, int userId, decimal previousQuantity);
    }
}
