/*
 * Source of profiles and discount groups as untyped object lists, with a synchronisation check and
 * a call that removes all positions.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe.Abstract
{
    public interface IDictionaryDiscoutGroupSource
    {

        IList<object> GetProfiles();
        IList<object> GetDiscoutGroups();
        bool IsSynchronized();
        void RemoveAllPositions();
    }
}
