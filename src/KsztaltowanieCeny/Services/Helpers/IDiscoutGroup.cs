/*
 * Loads the discount group tree as a list of DiscoutGroupPosition, reading through a connection
 * handler that the caller supplies.
 */
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System.Collections.Generic;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers
{
    public interface IDiscoutGroup
    {
        IList<DiscoutGroupPosition> GetDiscoutGroupTree(IConnectionHandler _conn);
    }
}
