/*
 * Loads one article stock row by id; ArticleLocationFactory treats null as not found.
 */
using ProfiBiznesRynkowy.Depot.Definitions.Dto;

namespace ProfiBiznesRynkowy.Depot.Definitions.Repositories
{
    public interface IArticleDepotRepository
    {
        ArticleDepotDto Query(int articleDepotId);
    }
}
