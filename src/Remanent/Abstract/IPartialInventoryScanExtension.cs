/*
 * Reads an article amount through an ArticlesAmount passed by ref, and adds an article to a
 * localisation in a warehouse.
 */
using SelroTro.MotoDB.Remanent.Models.ArticlesAmount;
namespace SelroTro.MotoDB.Remanent.Abstract
{
    public interface IPartialInventoryScanExtension
    {
        decimal GetArticlesAmount(ref ArticlesAmount data);
        void AddNewArticleToLocalisation(int artId, int localisationId, int warehouseId, int userId);
    }
}
