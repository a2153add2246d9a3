/*
 * Loads the discount group dictionary by reading every row of slowniki_grupy_rabatowe. It pulls
 * four ids out of the slgr_id JSON column as numerics and maps each row to a DiscoutGroupPosition.
 * The connection comes from the supplied handler and is disposed after the read.
 */
using Dapper;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System.Collections.Generic;
using System.Linq;
namespace SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers
{
    public class DiscoutGroupSource : IDiscoutGroup
    {
        public IList<DiscoutGroupPosition> GetDiscoutGroupTree(IConnectionHandler _conn)
        {
            List<DiscoutGroupPosition> discoutGroupPositions = new List<DiscoutGroupPosition>();

            string query = @"SELECT 
                                CAST(slgr_id ->> 'DiscoutGroupId' as numeric) as dg,
                                CAST(slgr_id ->> 'SubGroupId' as numeric) as sg,
                                CAST(slgr_id ->> 'RotationId' as numeric) as rot,
                                CAST(slgr_id ->> 'PriceIntervalId' as numeric) as pi
                            FROM slowniki_grupy_rabatowe";

            using (var conn = _conn.Open())
            {
                // The dynamic columns are cast to int, so a missing JSON key that yields null
                // fails at this point.
                discoutGroupPositions = conn.Query<dynamic>(query).Select(s => new DiscoutGroupPosition()
                {
                    DiscoutGroupId = (int)s.dg,
                    SubGroupId = (int)s.sg,
                    RotationId = (int)s.rot,
                    PriceIntervalId = (int)s.pi
                }).ToList();
            }
            return discoutGroupPositions;
        }
    }
}
