/*
 * Lists a contractor's unshipped MLDocuments from a starting date, saves final dates and routes,
 * updates shipments in bulk, and checks by document number whether a document has shipped.
 */
using SelroTro.MotoDB.LogisticMinimum.Models;
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.LogisticMinimum.Abstract
{
    public interface IMLDocumentsHandler
    {
        List<MLDocument> GetUnshippedDocuments(int contractorId, DateTime startingDate);

        void SaveFinalDateAndRoute(List<MLDocument> docs);

        void UpdateDocumentShipment(List<MLDocumentUpdateShipment> doc);

        bool CheckIfDocumentIsAlreadyShipped(string documentNumber);
    }
}
