/*
 * Groups the SQL text fragments that vary with the filters into select, from and where parts.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models.QueryParts
{
    public class ProductGroupsSalesReportRepositoryQueryParts
    {
        /// <summary>
        /// The three groups are created eagerly, so callers can set fragments without null checks.
        /// </summary>
        public QuerySelectParts SelectParts { get; set; } = new QuerySelectParts();
        public QueryFromParts FromParts { get; set; } = new QueryFromParts();
        public QueryWhereConditions WhereConditions { get; set; } = new QueryWhereConditions();
    }

    /// <summary>
    /// Each fragment starts as an empty string, not null, so a fragment that is never set adds
    /// nothing when it is inserted into query text.
    /// </summary>
    public class QueryFromParts
    {
        public string JoinTypeForContractors { get; set; } = string.Empty;
        public string JoinForServiceAgents { get; set; } = string.Empty;
    }

    public class QuerySelectParts
    {
        public string ServiceAgentAbbreviationFieldSelect { get; set; } = string.Empty;
    }

    /// <summary>
    /// One fragment per optional filter; a filter that does not apply stays empty and drops out of
    /// the condition text.
    /// </summary>
    public class QueryWhereConditions
    {
        public string InConditionForContractorTypes { get; set; } = string.Empty;
        public string EqualsConditionForContractorKind { get; set; } = string.Empty;
        public string InConditionForPrefixes { get; set; } = string.Empty;
        public string InConditionForBranchesIds { get; set; } = string.Empty;
        public string NotEqualsConditionForServices { get; set; } = string.Empty;
        public string NotEqualsConditionForRegenerationArticles { get; set; } = string.Empty;
        public string EqualsConditionForDiscounts { get; set; } = string.Empty;
        public string EqualsConditionForContractorServiceAgent { get; set; } = string.Empty;
    }
}
