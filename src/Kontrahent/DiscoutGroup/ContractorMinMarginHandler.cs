/*
 * Edits and lists a contractor's margin profiles by passing each call unchanged to the
 * ContractorMinMarginSource given at construction, returning the source's result as is.
 */
using SelroTro.MotoDB.Kontrahent.Models;
using SelroTro.Ogolne.Abstractions;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Kontrahent.DiscoutGroup
{
    public class ContractorMinMarginHandler : IEditContractorDiscout<ProfileMargin>
    {

        private readonly ContractorMinMarginSource _source;

        public ContractorMinMarginHandler(ContractorMinMarginSource source)
        {
            _source = source;
        }
        
        /// <summary>
        /// The contractor id is taken as object here but as int in GetAllProfileMargins, and is
        /// forwarded as received.
        /// </summary>
        public bool Edit(ProfileMargin position, object contractorId)
        {
            return _source.Edit(position, contractorId);
        }

        public List<ProfileMargin> GetAllProfileMargins(int contractorId)
        {
            return _source.GetAllProfileMargin(contractorId);
        }
    }
}
