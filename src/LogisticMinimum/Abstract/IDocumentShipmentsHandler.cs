/*
 * Updates expected shipment dates in bulk, and computes one expected date from an item, a
 * contractor id and a selected date.
 */
using SelroTro.MotoDB.LogisticMinimum.Models;
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.LogisticMinimum.Abstract
{
    public interface IDocumentShipmentsHandler
    {
        void UpdateShipmentExpectedDate(List<ShipmentDateDetails> s);

        DateTime GenerateExpectedShipmentDate(int selectedItem, int contractorId, DateTime selectedDate);
    }
}
