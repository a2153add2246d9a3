/*
 * Every stocktake step except the last two takes a location id, and most also take a user id, so
 * calls for different locations stay apart.
 */
using SelroTro.Ogolne.Models.Inventory;

namespace SelroTro.Ogolne.Abstractions.Inventory
{
    /// <summary>Partial stocktake of one storage location: check and start, scan, generate PLUS-R/MINUS-R, revert, finish and close.</summary>
    public interface IGenerateInventoryDocuments
    {
        string CheckIfPartialRemanentCanBeStarted(int localisationId, int userId);
        void BeginTemporaryInventory(int userId, int localisationId);
        byte AddPositionToLocalisationPartialInventory(int localisationId, int articleId, decimal qty, int userId);
        bool GeneratePartialRemanentDocument(int localisationId, int userId);
        void RevertInventoryProcess(int localisationId);
        void ResetPartialRemanentScan(int userId, int localisationId);
        /// <summary>
        /// The caller says through isDokExists whether a document already exists; this method does
        /// not take the document itself.
        /// </summary>
        void FinishLocalInventory(int userId, int localizationId, bool isDokExists);
        void ClosePartialInventory(ClosePartialInventoryDTO doc);
        /// <summary>
        /// All three ids are passed by ref, so the implementation may change them and the caller
        /// then sees the new values.
        /// </summary>
        decimal GetAmountOfArticles(ref int artId, ref int localizationId, ref int userId);
        int AddNewArticleToLocalisationPartialInventory(int artId, int localisationId, int warehouseId, int userId);
        bool IsDuringPartialInventory();
    }
}
