/*
 * Wraps any failure of RezerwacjaBuilder to create the reservation document, naming the contractor
 * and keeping the original exception as inner.
 */
using System;

namespace SelroTro.MotoDB.Documents.Exceptions
{
  [global::System.Serializable]
  public class FailedToCreateReservationForOnlineOrderException : Exception
  {

    public FailedToCreateReservationForOnlineOrderException() { }

    public FailedToCreateReservationForOnlineOrderException(int contractorId, Exception inner)
        : base(string.Format("Failed to create a new reservation for contractor [{0}]", contractorId), inner)
    {

    }
  }
}
