/*
 * Partial inventory operations for one localisation: begin, add an article quantity with a byte
 * result, generate a TempRemanentDoc passed by ref, finish with a flag saying whether a document
 * exists, or reset; amounts are read through an ArticlesAmount passed by ref.
 */
using SelroTro.MotoDB.Dtos.Remanent;
using SelroTro.MotoDB.Remanent.Models.ArticlesAmount;

namespace SelroTro.MotoDB.Remanent.Abstract
{
    public interface IPartialInventoryPartialSource
    {
        void BeginPartialInventory(int userId, int localisationId);

        byte AddPositionToLocalisationPartialInventory(int localisationId, int articleId, decimal qty, int userId);

        bool GeneratePartialRemanentDocument(ref TempRemanentDoc rem);

        void FinishLocalInventory(int userId, int localizationId, bool isDokExists);

        void ResetPartialInventoryLocalization(int userId, int localizationId);

        decimal GetArticlesAmount(ref ArticlesAmount data);
    }
}
