/*
 * Writes localisation history for the rows of a generated partial-inventory warehouse document.
 * PartialInventoryHistorySource returns the rows as PartialInventoryHistoryDAL objects, and
 * HistoriaLokalizacji stores each one. Both helpers are created in the constructor.
 */
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Services.Source;
using SelroTro.Ogolne.Dto.Magazyn;
using SelroTro.Ogolne.Models.Inventory;

namespace SelroTro.MotoDB.Remanent.Services
{
    public class PartialInventoryHistoryService : IPartialInventoryHistoryService
    {
        private readonly PartialInventoryHistorySource _source;
        private readonly HistoriaLokalizacji _historyService;

        public PartialInventoryHistoryService()
        {
            _historyService = new();
            _source = new();
        }
        /// <summary>
        /// Each row from the source becomes one SaveHistoryOfArticlesLocalization call, with the
        /// arguments in constructor order except that UserId comes third. If the source returns no
        /// rows, nothing is saved.
        /// </summary>
        public void SaveInHistory(int documentID, int userId, GenerateDocumentType docType)
        {
            foreach (var itm in _source.GetDataForParialInventoryHistoryWarehouseDocument(documentID, userId, docType))
            {
                _historyService.SaveHistoryOfArticlesLocalization(itm.ArticleId, itm.WarehousePositionId,
                    itm.UserId, itm.LocalisationId, 
                    itm.NewCount, itm.DefaultLocalisationId);
            } 
        }
    }
    /// <summary>
    /// Holds one history row. All values are set once in the constructor and are read-only after
    /// that.
    /// </summary>
    public sealed class PartialInventoryHistoryDAL
    {
        public int ArticleId { get; }
        public int WarehousePositionId { get; }
        public int UserId { get; }

        public int LocalisationId {  get; }
        public decimal NewCount { get; }
        public int DefaultLocalisationId {  get; }

        public PartialInventoryHistoryDAL(int articleId, int warehousePositionId, int userId, int localisationId, 
            decimal newCount, int defaultLocalisationId)
        {
            ArticleId = articleId;
            WarehousePositionId = warehousePositionId;
            UserId = userId;
            LocalisationId = localisationId;
            NewCount = newCount;
            DefaultLocalisationId = defaultLocalisationId;
        }
    }
}
