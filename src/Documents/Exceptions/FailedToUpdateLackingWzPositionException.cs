/*
 * Exception for a failed update of one position on a WZ document; the message gives the document
 * and position ids, and the cause stays as inner.
 */
using System;

namespace SelroTro.MotoDB.Documents.Exceptions
{
  [global::System.Serializable]
  public class FailedToUpdateLackingWzPositionException : Exception
  {

    public FailedToUpdateLackingWzPositionException() { }

    public FailedToUpdateLackingWzPositionException(int dokMagId, int pozId, Exception inner)
        : base(string.Format("Failed to update lacking position on Wz document with id= [{0}], position id=[{1}]", dokMagId, pozId), inner)
    {

    }
  }
}
