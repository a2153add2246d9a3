/*
 * Lists issued WZ documents in a date range with their delivery route, using one SQL query through
 * Dapper. The list can be narrowed by branch and by routes, and is sorted by route symbol, issue
 * date and number.
 */
using System.Data;
using System.Linq;
using Dapper;
using ProfiBiznesRynkowy.Dostawy.DTO;
using ProfiBiznesRynkowy.Dostawy.Queries.Queries;

namespace ProfiBiznesRynkowy.Dostawy.Queries.Handlers
{
    /// <summary>Lists issued WZ documents (dokument_mag 'W') with the routes they were assigned to (dokument_mag_dostawy), by route and date.</summary>
    public class DocumentsWzByRouteQueryHandler
    {
        private readonly IDbConnection _connection;

        public DocumentsWzByRouteQueryHandler(IDbConnection connection)
        {
            _connection = connection;
        }

        public DocumentsWzByRouteQueryResultItem[] Handle(DocumentsWzByRoutesQuery query)
        {
            // A null RouteIds is treated as empty, so no route filter is added.
            var routes = query.RouteIds ?? new int[0];
            // The route is tr_id_final when set, otherwise tr_id. Dates are compared by day only,
            // so any time in DateFrom or DateTo is ignored, and branch 0 turns off the branch
            // filter. The 'in :routes' clause is added only for a non-empty list.
            var sql = @"select st.tr_id as RouteId, st.symbol as RouteSymbol, d.dokmag_id as DocumentId, d.numer as Number,
                    d.data_wystawienia as IssueDate, d.kontr_skrot as ContractorShortName, round(coalesce(d.netto, 0) * coalesce(d.kurs, 1), 2) as NetWorth
                from dokument_mag d
                join dokument_mag_dostawy dmd on dmd.dokmag_id = d.dokmag_id
                join s_trasa st on st.tr_id = coalesce(dmd.tr_id_final, dmd.tr_id)
                where d.rodzaj = 'W' and d.status = 'W'
                  and date(d.data_wystawienia) between date(:dateFrom) and date(:dateTo)
                  and (:branchId = 0 or d.filia_id = :branchId)
                  " + (routes.Length > 0 ? "and st.tr_id in :routes" : "") + @"
                order by st.symbol, d.data_wystawienia, d.numer";
            // The anonymous object's property names match the :placeholders, and the rows are
            // copied into an array.
            return _connection.Query<DocumentsWzByRouteQueryResultItem>(sql, new
            {
                dateFrom = query.DateFrom, dateTo = query.DateTo, branchId = query.BranchId, routes
            }).ToArray();
        }
    }
}
