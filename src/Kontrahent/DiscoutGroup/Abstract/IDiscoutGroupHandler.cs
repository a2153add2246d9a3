/*
 * Per-contractor discount operations layered on IEditContractorDiscout<ContractorDiscout>: reading
 * the decimal discount for one DiscoutGroupPosition, adding and removing entries, listing all
 * entries of a contractor, and finding positions that carry the for-all option.
 */
using SelroTro.MotoDB.Kontrahent.Models;
using SelroTro.Ogolne.Abstractions;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Kontrahent.DiscoutGroup.Abstract
{
    public interface IDiscoutGroupHandler
        : IEditContractorDiscout<ContractorDiscout>
      
    {      
        decimal GetContractorDiscout(int contractorId, DiscoutGroupPosition position);

        void AddNewContractorDiscout(ContractorDiscout cd);

        void RemoveContractorDiscoutGroup(int contractorId, DiscoutGroupPosition discoutPosition);

        IList<ContractorDiscout> GetAllContractorDiscouts(int contractorId);

        /// <summary>
        /// Takes the value as a string rather than a decimal, together with a subgroups flag and
        /// the contractor id, and reports the outcome as a bool.
        /// </summary>
        bool SetValueForAllChildren(DiscoutGroupPosition dgp, string v, bool forAllSubgroups, int contractorId);

        List<DiscoutGroupPosition> GetPositionWithForAllOption(int contractorId);
    }
}
