/*
 * Reads article data with Dapper over an injected connection. It looks up the article id for a
 * prefix and index pair, the stored base price for an id, and the prefix and index pair for an id.
 */
using Dapper;
using SelroTro.Ogolne.Abstractions.Articles;
using SelroTro.Ogolne.Dto.Artykuly;
using SelroTro.Ogolne.ValueObjects.Artykuly;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Articles
{
    public class ArticleRepository : IArticleRepository
    {
        private readonly IDbConnection _dbConnection;

        public ArticleRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public int ZwrocNumerArtykulu(NumerCyvedor numerCyvedor)
        {
            // With no matching row the result is 0, and more than one matching row throws.
            return _dbConnection.QuerySingleOrDefault<int>(@"select art.art_id
                                    FROM artykul art
                                    where art.prefiks = :P_PREFIKS 
                                        and art.indeks = :P_INDEKS",
                                     new { P_PREFIKS = numerCyvedor.Prefiks, P_INDEKS = numerCyvedor.Indeks });
        }

        public decimal QueryBasePrice(int articleId)
        {
            // An unknown article id yields 0, which cannot be told apart from a stored zero price.
            return _dbConnection.QuerySingleOrDefault<decimal>("select cena_bazowa from artykul where art_id = :articleId", new { articleId = articleId });
        }

        public NumerCyvedorDto ZwrocPrefiksIndeks(int artId)
        {
            string query = @"select prefiks as Prefiks, 
                        indeks as Indeks 
                        from ARTYKUL 
                        WHERE art_id = :artid ";

            // Returns null when no row matches, and LINQ SingleOrDefault throws if a second row
            // comes back.
            return _dbConnection.Query<NumerCyvedorDto>(query, new { artid = artId }).SingleOrDefault();
        }
    }
}
