using System.Collections.Generic;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;

namespace ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Repositories
{
    public interface IGoodReceiptEntryReposistory
    {
        /// <summary>Receipt lines of the article with free quantity, oldest first.</summary>
        IEnumerable<GoodReceiptEntryDto> QueryGoodReceiptEntriesByFifo(int articleId);
    }
}
