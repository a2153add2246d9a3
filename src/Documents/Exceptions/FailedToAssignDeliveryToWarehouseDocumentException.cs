/*
 * DokumentMagazynowyService.PrzypiszWybranyTerminDostawy throws this when the warehouse document
 * already has a delivery; the message gives the document id.
 */
using System;

namespace SelroTro.MotoDB.Documents.Exceptions
{
  public class FailedToAssignDeliveryToWarehouseDocumentException : Exception
  {
    public FailedToAssignDeliveryToWarehouseDocumentException(int dokumentMagazynowyId) : base($"Dostawa dla dokumentu magazynowego o ID :{dokumentMagazynowyId} już istnieje.")
    {

    }
  }
}
