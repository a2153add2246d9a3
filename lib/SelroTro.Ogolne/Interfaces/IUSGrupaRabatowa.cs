/*
 * Declares operations on an article's discount group: reading the group positions, finding an
 * article's position or standard position, and moving an article to another group.
 */
using System.Collections.Generic;
using SelroTro.Ogolne.Models;
using SelroTro.Ogolne.Slowniki.Models;
namespace SelroTro.Ogolne.Interfaces
{
    public interface IUSGrupaRabatowa
    {
        bool ChangeArticleDiscoutGroup(USGrupaRabatowaOnView key, int art_id);
        /// <summary>
        /// Moves the article by group id instead of by a view entry.
        /// </summary>
        bool ChangeArticleDiscoutGroup(int newDiscoutGroup, int art_id);
        List<USGrupaRabatowaOnView> GetArticleGroups();
        DiscoutGroupsUnit.DiscoutGroupPosition GetPositionForArticleById(int articleId, decimal basePrice = -1);
        List<KeyValuePair<string, int>> GetStandardArticleGroups();
        int GetStandardPositionForArticleById(int articleId);
    }
}
