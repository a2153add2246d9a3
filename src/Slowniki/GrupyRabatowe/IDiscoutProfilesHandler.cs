/*
 * Discount profiles on top of IEditContractorDiscout<DiscoutGroupsUnit>: bulk saving
 * DiscoutGroupsUnit values, reading every value of one profile number, and editing a contractor's
 * profile by profile number.
 */
using SelroTro.Ogolne.Abstractions;
using SelroTro.Ogolne.Slowniki.Models;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public interface IDiscoutProfilesHandler
        : IEditContractorDiscout<DiscoutGroupsUnit>
    {
        void SaveDiscoutsIntoProfiles(IList<DiscoutGroupsUnit> values);

        IEnumerable<DiscoutGroupsUnit> GetAllContractorProfilesValues(int profileNo);

        void EditContractorProfile(int profileNo, int contractorId);
    }
}
