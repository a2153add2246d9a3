/*
 * RezerwacjaBuilder.Build throws this when reserving one item fails; it names the item and the
 * reservation document.
 */
using SelroTro.Ogolne.ValueObjects.Artykuly;
using System;

namespace SelroTro.MotoDB.Documents.Exceptions
{
  [global::System.Serializable]
  public class FailedToAddOrderItemToReservationExeception : Exception
  {

    public FailedToAddOrderItemToReservationExeception() { }

    /// <summary>
    /// numerCyvedor must not be null, since its Identity is read while the message is formatted.
    /// </summary>
    public FailedToAddOrderItemToReservationExeception(int reservationId, NumerCyvedor numerCyvedor, Exception inner)
        : base(string.Format("Failed add item [{0}] to reservation [{1}]", numerCyvedor.Identity, reservationId), inner)
    {

    }
  }
}
