/*
 * Holds the query constraints' filter values without the date range or document-type constraint.
 * It adds a flag for whether the contractor has a service agent assigned, alongside the grouping
 * type.
 */
using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums;
using SelroTro.Ogolne.Consts;
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models
{
    public class ProductGroupsSalesReportRepositoryQueryPartsFormatterInput
    {
        public int[] BranchesIds { get; set; }

        public string Prefixes { get; set; }

        public bool IncludeServices { get; set; }

        public bool IncludeRegenerationArticles { get; set; }

        public bool IncludeDiscounts { get; set; }

        public ContractorKind ContractorKind { get; set; }

        public ContractorType[] ContractorTypes { get; set; }

        public int ServiceAgentId { get; set; }

        public bool IsContractorHasServiceAgentAssigned { get; set; }

        public ProductGroupsSalesReportGrouping GroupingType { get; set; }
    }
}
