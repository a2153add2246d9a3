/*
 * Exposes partial-inventory localisations through the IDataOperations contract. Each supported
 * operation is passed to a PartialInventoryLocalisationSource that the constructor creates, and in
 * most cases the method name matches the source's.
 */
using System;
using System.Collections.Generic;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Services.Source;
using SelroTro.Ogolne.Models.Inventory;

namespace SelroTro.MotoDB.Remanent.Services
{
    public class PartialInventoryLocalisationHandler : IDataOperations<InventoryLocalisation>
    {
        private readonly PartialInventoryLocalisationSource _service;
        public PartialInventoryLocalisationHandler()
        {
            _service = new();
        }

        /// <summary>
        /// Add is routed to the source's AddLocalizationStatus, not to a method named Add.
        /// </summary>
        public void Add(InventoryLocalisation sourceData)=> _service.AddLocalizationStatus(sourceData);
        public void Edit(InventoryLocalisation sourceData) => _service.Edit(sourceData);
        public InventoryLocalisation[] GetAllPositions() => _service.GetAllPositions();
        public InventoryLocalisation GetAllPositionWithArgument(int warehouseID, string prefiks_index_rem)
        {
            throw new NotImplementedException();
        }

        public List<InventoryLocalisation> GetAllScanItems(decimal id, decimal locationID)
        {
            throw new NotImplementedException();
        }

        public List<InventoryLocalisation> GetPositions(List<InventoryPartial> id)=> _service.GetPositions(id);
        public InventoryLocalisation GetSinglePosition(int id) => _service.GetSinglePosition(id);
        /// <summary>
        /// localizationId goes to the source by ref, but it is this method's own copy. Any change
        /// the source makes to it never reaches the caller.
        /// </summary>
        public KeyValuePair<char, int> GetStatus(int localizationId) => _service.GetStatus(ref localizationId);
        public void Remove(int[] id) => _service.Remove(id);
    }
}
