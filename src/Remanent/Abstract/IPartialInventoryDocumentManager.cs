/*
 * Removes generated documents for a localisation on the caller's connection, and lists unclosed
 * partial inventory documents per branch id.
 */
using SelroTro.Ogolne.Models.Inventory;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Remanent.Abstract
{
    public interface IPartialInventoryDocumentManager
    {
        void RemoveGeneratedDocumentsByLocalisationId(int localisationId, System.Data.IDbConnection conn);

        List<UnclosedPartialInventoryDocuments> GetUnclosedDocuments(int branchId);
    }
}
