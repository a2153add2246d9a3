using System;

namespace ProfiBiznesRynkowy.Dostawy.Queries.Queries
{
    /// <summary>Issued goods-issue (WZ) documents of a period, by delivery route. Empty RouteIds = all routes; BranchId 0 = all branches.</summary>
    public class DocumentsWzByRoutesQuery
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public int[] RouteIds { get; set; } = new int[0];
        public int BranchId { get; set; }
    }
}
