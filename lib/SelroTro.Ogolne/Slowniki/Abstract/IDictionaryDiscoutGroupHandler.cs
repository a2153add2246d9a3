/*
 * Contract for keeping the extended discount dictionary: edit entries or their names, save new
 * ones directly or from a parent position, remove a position at one tree level, and read entries
 * and minimum margins.
 */
using System.Collections.Generic;
using SelroTro.Ogolne.Slowniki.Models;
namespace SelroTro.Ogolne.Slowniki.Abstract
{
    public interface IDictionaryDiscoutGroupHandler
    {
        void Edit(DiscoutGroupsUnit position);
        void Edit(DiscoutGroupUnitName position);
        bool RemoveDiscoutGroupFromDictionary(DiscoutGroupsUnit.DiscoutGroupPosition id, DictionaryPositionType positionType);
        List<DiscoutGroupsUnit> GetAll();
        decimal GetMinMarginByPosition(string position);
        /// <summary>
        /// Besides the matching entries, hands a profile number back through profileNo.
        /// </summary>
        List<DiscoutGroupsUnit> GetPositionByDiscoutName(string discoutName, out int profileNo);
        void SaveNew(DiscoutGroupsUnit position);
        bool SaveNewBasedOnParentValue(object additionalData, DictionaryPositionType positionType, DiscoutGroupsUnit.DiscoutGroupPosition parent);
    }
}
