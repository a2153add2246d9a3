/*
 * Saves ContractorDiscout entries in bulk and reads back every entry for one contractor id.
 */
using SelroTro.MotoDB.Kontrahent.Models;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Kontrahent.DiscoutGroup.Abstract
{
    public interface IDiscoutModificationHandler
    {
        void SaveContractorPositions(IList<ContractorDiscout> discouts);

        IList<ContractorDiscout> GetAllContractorDiscouts(int contractorId);
    }
}
