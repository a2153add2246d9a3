/*
 * Looks up articles: the id for a NumerCyvedor number, and, by article id, the base price and the
 * prefix-and-index number.
 */
using SelroTro.Ogolne.Dto.Artykuly;
using SelroTro.Ogolne.ValueObjects.Artykuly;
namespace SelroTro.Ogolne.Abstractions.Articles
{
    public interface IArticleRepository
    {
        int ZwrocNumerArtykulu(NumerCyvedor numerCyvedor);
        decimal QueryBasePrice(int articleId);
        NumerCyvedorDto ZwrocPrefiksIndeks(int artId);
    }
}
