/*
 * Per-contractor list of DiscoutGroupPosition entries without minimum margin control, with
 * insert-or-update and removal of single positions, each reporting its result as a bool.
 */
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public interface IMinMarginControlHandler
    {
        List<DiscoutGroupPosition> GetGroupsWithoutMinMarginControl(int contractorId);

        bool InsertUpdateDiscoutPosition(int contractorId, DiscoutGroupPosition dgp);

        bool RemovePosition(int contractorId, DiscoutGroupPosition dgp);
    }
}
