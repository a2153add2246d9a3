/*
 * Business exception for an article whose quantity is wrongly split across locations; its message
 * gives the article number and quantity and asks the user to check location stock against delivery
 * documents.
 */
using SelroTro.Ogolne.Exceptions;

namespace SelroTro.MotoDB.Exceptions
{
    public class IncorrectArticleSegregationException : BusinessLogicException
    {
        public IncorrectArticleSegregationException(string cyvedorNumber, decimal quantity) : base($"Artykuł [{cyvedorNumber}] {quantity} źle rozłożony. Zweryfikuj stany lokalizacji z dokumentami dostaw, a następnie popraw rozłożenie artykułów")
        {
        }
    }
}
