/*
 * Passes partial-inventory document calls through to a PartialInventoryDocumentmanagerSource that
 * the constructor creates. Removal by localisation uses the caller's open connection, so it can
 * share that connection with other removal steps.
 */
using System.Collections.Generic;
using System.Data;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Services.Source;
using SelroTro.Ogolne.Models.Inventory;

namespace SelroTro.MotoDB.Remanent.Services
{
    public class PartialInventoryDocumentManager : IPartialInventoryDocumentManager
    {
        private readonly PartialInventoryDocumentmanagerSource _service;

        public PartialInventoryDocumentManager()
        {
            _service = new();
        }

        public void RemoveGeneratedDocumentsByLocalisationId(int localisationId, IDbConnection conn)=> _service.RemoveGeneratedDocumentsByLocalisationId(localisationId, conn);
        public List<UnclosedPartialInventoryDocuments> GetUnclosedDocuments(int branchId) => _service.GetUnclosedDocuments(branchId);
    }
}
