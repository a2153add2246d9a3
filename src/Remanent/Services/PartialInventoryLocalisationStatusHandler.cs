/*
 * Reads and changes inventory localisation statuses. Most calls go to
 * PartialInventoryLocalisationStatusSource. The Edit overload that takes a connection goes to
 * PartialInventorySnapshotAdvancedActionSource. Both sources are created in the constructor.
 */
using System.Data;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Services.Source;
using SelroTro.Ogolne.Models.Inventory;

namespace SelroTro.MotoDB.Remanent.Services
{
    public class PartialInventoryLocalisationStatusHandler: IPartialInventoryLocalisationStatusHandler
    {
        private readonly PartialInventoryLocalisationStatusSource _service;
        private readonly PartialInventorySnapshotAdvancedActionSource _advanceService;

        public PartialInventoryLocalisationStatusHandler()
        {
            _service = new();
            _advanceService = new();
        }
        public void Create(InventoryLocalisationStatus s) => _service.Create(s);
        /// <summary>
        /// Without a connection, editing is handled by the status source itself.
        /// </summary>
        public void Edit(InventoryLocalisation s) => _service.Edit(s);
        /// <summary>
        /// With a caller-supplied connection, editing goes to the advanced-action source's
        /// EditLocalisationStatus, so it shares the caller's connection.
        /// </summary>
        public void Edit(InventoryLocalisation inventory, IDbConnection conn) => _advanceService.EditLocalisationStatus(inventory, conn);
        public InventoryLocalisationStatus[] GetLocalisationStatus()=> _service.GetLocalisationStatus();
        public InventoryLocalisationStatus GetSingleLocalisationStatus(int localisationId) => _service.GetSingleLocalisationStatus(localisationId);
        public InventoryLocalisationStatus[] GetWarehouseLocalisationsStatuses(int warehouseId) => _service.GetWarehouseLocalisationsStatuses(warehouseId);
        public void RemoveBFinisedLocalization() =>_service.RemoveBFinisedLocalization();
        public void SetFinisedStatusByDocument(int ids) => _service.SetFinisedStatusByDocument(ids);
        /// <summary>
        /// Runs on the caller's connection, so it can be grouped with other removals by
        /// localisation.
        /// </summary>
        public void RemoveLocalisationStatus(int localisation, IDbConnection conn) => _service.RemoveLocalisationStatus(localisation, conn);
    }
}
