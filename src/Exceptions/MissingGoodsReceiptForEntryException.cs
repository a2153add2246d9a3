/*
 * Business exception raised when no goods-receipt position can be found as the sales source for an
 * entry; its message gives the article number and quantity.
 */
using SelroTro.Ogolne.Exceptions;

namespace SelroTro.MotoDB.Exceptions
{
    public class MissingGoodsReceiptForEntryException : BusinessLogicException
    {
        public MissingGoodsReceiptForEntryException(string cyvedorNumber, decimal quantity) : base($"Dla pozycji [{cyvedorNumber}] {quantity} szt. nie udało się znaleźć źródła sprzedaży (brak dostępnych pozycji na dokumentach PZ/PzK/PzW)")
        {
        }
    }
}
