/*
 * Raised when an article number has no match. The message embeds its Identity; a null number gives
 * "Article [] not found".
 */
using SelroTro.Ogolne.ValueObjects.Artykuly;

namespace SelroTro.Ogolne.Exceptions.Artykuly
{
    public class ArticleNotFoundException : System.Exception
    {
        public ArticleNotFoundException(NumerCyvedor numerCyvedor)
            : base(string.Format("Article [{0}] not found", numerCyvedor?.Identity))
        {
            NumerCyvedor = numerCyvedor;
        }

        /// <summary>
        /// Holds the number passed in, null included.
        /// </summary>
        public NumerCyvedor NumerCyvedor { get; }
    }
}
