/*
 * One row of the WZ-by-route result; Dapper fills each property from the SQL column alias of the
 * same name.
 */
using System;

namespace ProfiBiznesRynkowy.Dostawy.DTO
{
    /// <summary>One WZ document on one delivery route.</summary>
    public class DocumentsWzByRouteQueryResultItem
    {
        public int RouteId { get; set; }
        public string RouteSymbol { get; set; }
        public int DocumentId { get; set; }
        public string Number { get; set; }
        public DateTime IssueDate { get; set; }
        public string ContractorShortName { get; set; }
        /// <summary>
        /// The net value times the document's rate, rounded to two places; a missing net counts as
        /// 0 and a missing rate as 1.
        /// </summary>
        public decimal NetWorth { get; set; }
    }
}
