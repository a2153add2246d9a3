/*
 * Records a document id in history together with the user id and a GenerateDocumentType.
 */
using SelroTro.Ogolne.Dto.Magazyn;

namespace SelroTro.MotoDB.Remanent.Services
{
    public interface IPartialInventoryHistoryService
    {
        void SaveInHistory(int documentID, int userId, GenerateDocumentType docType);
    }
}
