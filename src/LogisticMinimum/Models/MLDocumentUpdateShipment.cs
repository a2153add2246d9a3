/*
 * Parameter carriers for moving a document to another shipment. MLDocumentUpdateShipment holds
 * what UpdateDocumentShipment writes per document, and ShipmentDateDetails pairs a document with a
 * shipment, a route and an expected date.
 */
using System;

namespace SelroTro.MotoDB.LogisticMinimum.Models
{
    public class MLDocumentUpdateShipment
    {
        public int DocumentId;
        public int OldShipmentId;
        public int RouteId;
        public int NewShipmentId;
        /// <summary>
        /// Written into dokument_mag.trasa_odbior for the document.
        /// </summary>
        public string ShipmentName;
        /// <summary>
        /// A null value stores NULL in spodziewany_wyjazd.
        /// </summary>
        public DateTime? NewDate;

        public MLDocumentUpdateShipment(int documentId, int oldShipmentId, int routeId, int newShipmentId, string shipmentName, DateTime? newDate)
        {
            DocumentId = documentId;
            OldShipmentId = oldShipmentId;
            RouteId = routeId;
            NewShipmentId = newShipmentId;
            ShipmentName = shipmentName;
            NewDate = newDate;
        }
    }

    public class ShipmentDateDetails
    {
        public int DocumentId { get; set; }
        public int ShipmentId { get; set; }
        public int RouteId { get; set; }
        public DateTime ExpectedDate { get; set; }
    }
}
