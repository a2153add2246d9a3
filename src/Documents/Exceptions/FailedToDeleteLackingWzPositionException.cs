/*
 * Exception for a failed deletion of one position from a WZ document; the message gives the
 * document and position ids, and the cause stays as inner.
 */
using System;

namespace SelroTro.MotoDB.Documents.Exceptions
{
  [global::System.Serializable]
  public class FailedToDeleteLackingWzPositionException : Exception
  {

    public FailedToDeleteLackingWzPositionException() { }

    public FailedToDeleteLackingWzPositionException(int dokMagId, int pozId, Exception inner)
        : base(string.Format("Failed to delete lacking position from Wz document with id=[{0}], position id=[{1}]", dokMagId, pozId), inner)
    {

    }
  }
}
