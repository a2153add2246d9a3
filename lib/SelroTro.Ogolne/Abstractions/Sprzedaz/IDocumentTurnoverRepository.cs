using System;
using SelroTro.Ogolne.Dto.Dokument;

namespace SelroTro.Ogolne.Abstractions.Sprzedaz
{
    /// <summary>An article's movements on documents in a date range.</summary>
    public interface IDocumentTurnoverRepository
    {
        DocumentTurnoverInfoDto[] GetArticleTurnoverInfos(int articleId, int depotId, int branchId, DateTime fromDate, DateTime toDate);
    }
}
