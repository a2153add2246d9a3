/*
 * Sends PartialInventoryDocumentHandler calls to a PartialInventoryDocumentSource that the
 * constructor creates.
 */
using System.Data;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Services.Source;
using SelroTro.Ogolne.Dto.Magazyn;

namespace SelroTro.MotoDB.Remanent.Services
{
    public class PartialInventoryLinkedDocument : IPartialInventoryDocumentHandler
    {
        private readonly PartialInventoryDocumentSource _service;
        public PartialInventoryLinkedDocument()
        {
            _service = new();
        }
        public void Create(PartialInventoryDocument c) => _service.Create(c);
        public void UpdateWarehouseLocalisationQuantity(GenerateDocumentType docType, int documentId) => _service.UpdateWarehouseLocalisationQuantity(docType, documentId);
        public void RemovePartialInventoryDocumentHandler(int docId) => _service.RemovePartialInventoryDocumentHandler(docId);
        /// <summary>
        /// Calls the source's RemoveDocumentsLinkedWithLocalisation on the caller's connection, so
        /// the removal can run alongside other work on that connection.
        /// </summary>
        public void RemoveAllDocLinkedWithLocalisation(int localisationId, IDbConnection conn)=> _service.RemoveDocumentsLinkedWithLocalisation(localisationId,conn);
    }
}
