/*
 * Builds the SQL fragments for a product-group sales report from the report's filter input.
 * GetQueryParts starts with a left outer join to contractors and then fills in select, join and
 * where pieces for each filter that is set. A contractor-type or contractor-kind filter replaces
 * that join type with a blank. Prefixes become numbered bind placeholders whose values come from
 * GetPrefixes, while branch ids are written straight into the text by FormatBranchesIdsFor.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales
{
    using System.Linq;
    using Ogolne.Extensions;
    using Ogolne.Consts;
    using Models;
    using Models.QueryParts;

    public class ProductGroupsSalesReportRepositoryQueryPartsFormatter
    {
        public ProductGroupsSalesReportRepositoryQueryParts GetQueryParts(ProductGroupsSalesReportRepositoryQueryPartsFormatterInput formatterInput)
        {
            var queryParts = new ProductGroupsSalesReportRepositoryQueryParts();

            // This is only a default: the contractor-type and contractor-kind filters below
            // overwrite it with a single space.
            queryParts.FromParts.JoinTypeForContractors = " left outer ";

            // The service agent column and its join are added only when grouping by contractor.
            if (formatterInput.GroupingType == Models.Enums.ProductGroupsSalesReportGrouping.ByContractor)
            {
                queryParts.SelectParts.ServiceAgentAbbreviationFieldSelect = ",u.nazwisko_imie as obsluga";
                queryParts.FromParts.JoinForServiceAgents = " left outer join uzytkownik u on k.nr_obslugi = u.uzyt_id ";
            }

            if (formatterInput.ContractorTypes != null && formatterInput.ContractorTypes.Length > 0)
            {
                var contractorTypes = formatterInput.ContractorTypes.ToArray().DbConcat();
                queryParts.WhereConditions.InConditionForContractorTypes = " and k.rodzaj_kraj in (" + contractorTypes + ") ";

                queryParts.FromParts.JoinTypeForContractors = " ";
            }

            if (formatterInput.ContractorKind != ContractorKind.All)
            {
                // Casting the enum to char writes its underlying value as one quoted character.
                queryParts.WhereConditions.EqualsConditionForContractorKind = " and k.profiauto = '" + (char) formatterInput.ContractorKind + "' ";

                queryParts.FromParts.JoinTypeForContractors = " ";
            }

            if (!string.IsNullOrEmpty(formatterInput.Prefixes))
            {
                // One placeholder is made per parsed prefix, so "'ab','cd'" gives
                // :prefix0,:prefix1. The caller must bind GetPrefixes' values in that same order.
                queryParts.WhereConditions.InConditionForPrefixes = " and a.prefiks in (" + string.Join(",", GetPrefixes(formatterInput.Prefixes).Select((prefix, i) => ":prefix" + i)) + ") ";
            }

            // A null array skips the filter. An empty one gives "in (NULL)", which matches no
            // rows.
            if (formatterInput.BranchesIds != null)
            {
                string branchesIds = FormatBranchesIdsFor(formatterInput.BranchesIds);
                queryParts.WhereConditions.InConditionForBranchesIds = " and d.filia_id in (" + branchesIds + ")";
            }

            if (!formatterInput.IncludeServices)
            {
                queryParts.WhereConditions.NotEqualsConditionForServices = " and a.rodzaj <> 'U' ";
            }

            if (!formatterInput.IncludeRegenerationArticles)
            {
                queryParts.WhereConditions.NotEqualsConditionForRegenerationArticles = " and a.rodzaj <> 'K' ";
            }

            if (!formatterInput.IncludeDiscounts)
            {
                // Keeps only rows whose p.znacznik has bit 512 clear.
                queryParts.WhereConditions.EqualsConditionForDiscounts = " and (p.znacznik & " + 512 + ")=0 ";
            }

            if (formatterInput.IsContractorHasServiceAgentAssigned)
            {
                // The caller must supply :serviceAgentId.
                queryParts.WhereConditions.EqualsConditionForContractorServiceAgent = " and k.nr_obslugi = :serviceAgentId ";
            }

            return queryParts;
        }

        /// <summary>
        /// Splits a prefix list such as "'ab', 'C''D'" into the upper-case values AB and C'D, which
        /// the queries bind as :prefix0, :prefix1 and so on.
        /// </summary>
        public static string[] GetPrefixes(string prefixes)
        {
            // Upper-casing happens before the quotes are stripped. A value that is not wrapped in
            // quotes at both ends is kept as it is after trimming.
            return prefixes.ToUpper().Split(',').Select(prefix => prefix.Trim())
                .Select(prefix => prefix.Length >= 2 && prefix[0] == '\'' && prefix[prefix.Length - 1] == '\'' ? prefix.Substring(1, prefix.Length - 2).Replace("''", "'") : prefix)
                .ToArray();
        }

        private static string FormatBranchesIdsFor(int[] branches)
        {
            if (branches.Length == 0)
            {
                return "NULL";
            }

            var builder = new System.Text.StringBuilder();
            foreach (var branchId in branches)
            {
                builder.AppendFormat("{0},", branchId);
            }

            // {3, 7} builds "3,7," and the trim leaves "3,7".
            return builder.ToString().TrimEnd(',');
        }
    }
}
