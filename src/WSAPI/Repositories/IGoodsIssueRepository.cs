/*
 * Returns goods issue headers for a contractor id, and the entries of one goods issue.
 */
using SelroTro.MotoDB.WSAPI.Models;

namespace SelroTro.MotoDB.WSAPI.Repositories
{
    interface IGoodsIssueRepository
    {
        GoodsIssueHeaderDto[] GetGoodsIssue(int ContractorId);
        GoodsIssueEntryDto[] GetGoodsIssueEntries(int goodIssueId);
    }
}
