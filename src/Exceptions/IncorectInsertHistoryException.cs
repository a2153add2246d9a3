/*
 * Exception for a failure to save a document position to history; its message names the document
 * and appends the underlying error text.
 */
using SelroTro.Ogolne.Exceptions;

namespace SelroTro.MotoDB.Exceptions
{
    public class IncorectInsertHistoryException : BusinessLogicException
    {
        public IncorectInsertHistoryException(string doc, string exMessage) : base("Nie powiodło się zapisanie pozycji dokumentu " + doc + " w historii. Wystąpił nieprzewidziany błąd: "+exMessage)
        {
        }
    }
}
