/*
 * Carries every filter for the product-group sales query: branch ids, prefixes, whether services,
 * regeneration articles and discounts are kept, contractor kind and types, a date range, a service
 * agent id, a document-type constraint and the grouping used for the results.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models.Params
{
    using System;
    using Enums;
    using Ogolne.Consts;

    public class ProductGroupsSalesReportRepositoryQueryConstraints
    {
        public int[] BranchesIds { get; set; }

        public string Prefixes { get; set; }

        public bool IncludeServices { get; set; }

        public bool IncludeRegenerationArticles { get; set; }

        public bool IncludeDiscounts { get; set; }

        public ContractorKind ContractorKind { get; set; }

        public ProductGroupsSalesReportGrouping GroupingType { get; set; }

        public ContractorType[] ContractorTypes { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        public int ServiceAgentId { get; set; }

        public ProductGroupsSalesReportDocumentsTypeConstraint DocumentsTypeConstraint { get; set; }
    }
}
