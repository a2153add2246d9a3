/*
 * Contract for a contractor's "for all subgroups" flags: list flagged positions, switch one per
 * position and profile, and reset the profile number.
 */
using System.Collections.Generic;
using SelroTro.Ogolne.Slowniki.Models;
namespace SelroTro.Ogolne.Slowniki.Abstract
{
    public interface IDiscoutGroupExtraOptions
    {
        List<DiscoutGroupOption> GetAllPositionsWithMarkedForAllOption(int contractorId);
        bool UpdateContractorForAllField(int contractorId, DiscoutGroupsUnit.DiscoutGroupPosition dgp, int profileNo, bool isOn);
        void UpdateProfileNoForAllFields(int contractorId, int profileNo);
    }
}
