/*
 * Exposes minimum-margin-control operations and synchronization through one class by forwarding
 * each call unchanged to the injected MinMarginControllHandlerSource, which does all the work;
 * this class holds no other state.
 */
using SelroTro.Ogolne.Abstractions.Slowniki;
using SelroTro.Ogolne.Slowniki.Abstract;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public class MinMarginControlHandler : IMinMarginControlHandler, ISynchronized
    {
        /// <summary>
        /// The source is injected rather than built here, so its lifetime and its connection belong
        /// to the caller.
        /// </summary>
        private readonly MinMarginControllHandlerSource _source;
        public MinMarginControlHandler(MinMarginControllHandlerSource source)
        {
            _source = source;
        }

        public List<Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition> GetGroupsWithoutMinMarginControl(int contractorId)
        {
            return _source.GetGroupsWithoutMinMarginControl(contractorId);
        }

        /// <summary>
        /// Forwards to the source's combined insert-or-update method and returns its result
        /// unchanged.
        /// </summary>
        public bool InsertUpdateDiscoutPosition(int contractorId, Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition position)
        {
            return _source.InsertUpdate_bezpiecznik_brak_ksztaltowanieCeny(contractorId, position);
        }

        public bool IsSynchronized()
        {
            return _source.IsSynchronized();
        }

        public bool RemovePosition(int contractorId, Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition dgp)
        {
            return _source.RemovePosition(contractorId, dgp);
        }

        public void Synchronize()
        {
            _source.Synchronize();
        }
    }
}
