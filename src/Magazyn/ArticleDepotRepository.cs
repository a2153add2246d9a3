/*
 * Loads one article-depot row by id through Dapper, joining the depot table to add its branch id.
 */
using Dapper;
using ProfiBiznesRynkowy.Depot.Definitions.Dto;
using ProfiBiznesRynkowy.Depot.Definitions.Repositories;
using System.Data;

namespace SelroTro.MotoDB.Magazyn
{
    public class ArticleDepotRepository : IArticleDepotRepository
    {
        private readonly IDbConnection _dbConnection;

        public ArticleDepotRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public ArticleDepotDto Query(int articleDepotId)
        {
            // Aliases must match ArticleDepotDto property names for mapping; the inner join drops
            // rows whose depot lacks an s_magazyn entry.
            const string sql = @"select 
				    m.mag_id as Id
, m.art_id as ArticleId
, sm.filia_id as BranchId
, m.nr_magazynu as DepotId
				from 
					magazyn m
                    JOIN s_magazyn sm ON m.nr_magazynu = sm.nr_magazynu
				where 
					m.mag_id = :articleDepotId";

            // Returns null when nothing matches, and throws when several rows match.
            var query = _dbConnection.QuerySingleOrDefault<ArticleDepotDto>(sql,
                new { articleDepotId });
            return query;
        }
    }
}
