/*
 * Message-only exception: the exchange rate and discount must be set once a sales document has a
 * status other than draft.
 */
using System;

namespace SelroTro.MotoDB.Documents.Exceptions
{
  public class InvalidSalePriceDataException : Exception
  {
    public InvalidSalePriceDataException() : base("Exchange rate and discount can not be empty in the case when sales document status is filled" +
      " and other than draft.")
    {
    }
  }
}
