/*
 * Branch lookups: article availability for prefix indexes in one branch, selected order
 * date-times, a branch resolved from a purchase command, and an optional main branch id.
 */
using Dapper;
using SelroTro.MotoDB.NadrzednoscFilii.Models;
using SelroTro.MotoDB.Online;
using System.Collections.Generic;

namespace SelroTro.MotoDB.NadrzednoscFilii.Services.Source
{
    public interface IBranchRepository
    {
        List<ArticleAvailability> GetArticleAvailabilities(List<string> prefixIndex, int branchId);
        List<BranchOrderDateTimes> GetSelectedDateTimes();
        int GetBranchByContractor(PurchaseProductsOnlineCommand ppo);
        int? GetMainBranchId(int branchId);
    }
}
