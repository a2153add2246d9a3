/*
 * Implements IDiscoutGroupExtraOptions by forwarding each call unchanged to a
 * DiscoutGroupExtraOptionSource built on the supplied connection handler. This class adds no logic
 * of its own, so all behaviour lives in the source.
 */
using System.Collections.Generic;
using SelroTro.MotoDB.GrupyRabatowe.Source;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Slowniki.Abstract;
using SelroTro.Ogolne.Slowniki.Models;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;

namespace SelroTro.MotoDB.GrupyRabatowe.Services
{
    public class DiscoutGroupExtraOptionService : IDiscoutGroupExtraOptions
    {
        /// <summary>
        /// Created once per service in the constructor and reused for every call.
        /// </summary>
        readonly DiscoutGroupExtraOptionSource _source;
        public DiscoutGroupExtraOptionService(IConnectionHandler conn)
        {
            _source = new DiscoutGroupExtraOptionSource(conn);
        }
        public List<DiscoutGroupOption> GetAllPositionsWithMarkedForAllOption(int contractorId) => _source.GetAllPositionsWithMarkedForAllOption(contractorId);
        /// <summary>
        /// Returns the source's result; isOn sets the contractor's for-all flag for this group and
        /// profile.
        /// </summary>
        public bool UpdateContractorForAllField(int contractorId, DiscoutGroupPosition dgp, int profileNo, bool isOn) => _source.UpdateContractorForAllField(contractorId, dgp, profileNo, isOn);
        public void UpdateProfileNoForAllFields(int contractorId, int profileNo) => _source.UpdateProfileNoForAllFields(contractorId, profileNo);
    }
}
