/*
 * Inbound supply operations: saving an InboundSupply to history with an int result, updating that
 * history, checking confirmation by document number, and loading positions or supplies from id
 * lists or existing documents.
 */
using SelroTro.MotoDB.InboundManagement.Models;
using System.Collections.Generic;

namespace SelroTro.MotoDB.InboundManagement
{
    public interface IInboundService
    {

        int SaveInHistory(InboundSupply document);

        void UpdateHistory(InboundSupply document);

        bool IsDocumentConfirmed(string documentNumber);

        List<DocumentPosition> GetOnStockPositions(List<int> positions);

        InboundSupply GetSinglePostionByPositionID(InboundSupply doc);

        List<InboundSupply> LoadInboundSupplies(List<InboundSupply> positions);
    }
}
