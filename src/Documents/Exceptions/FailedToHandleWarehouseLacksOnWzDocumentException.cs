/*
 * Exception for a failure while handling missing stock on a WZ document; the message names the
 * document id and the cause stays as the inner exception.
 */
using System;

namespace SelroTro.MotoDB.Documents.Exceptions
{
  [global::System.Serializable]
  public class FailedToHandleWarehouseLacksOnWzDocumentException : Exception
  {

    public FailedToHandleWarehouseLacksOnWzDocumentException() { }

    public FailedToHandleWarehouseLacksOnWzDocumentException(int dokMagId, Exception inner)
        : base(string.Format("Failed to handle warhouse lacks on Wz document with id= [{0}].", dokMagId), inner)
    {

    }
  }
}
