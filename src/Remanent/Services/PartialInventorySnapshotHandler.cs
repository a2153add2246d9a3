/*
 * Manages partial-inventory snapshot rows through two sources that the constructor creates.
 * PartialInventorySnapshotSource handles adding, reads, removal by id, price summaries and
 * scan-article removal. PartialInventorySnapshotAdvancedActionSource handles locking a snapshot
 * for editing, releasing that lock and removing a localisation's snapshot. A caller edits through
 * LockSnapShotForEditing, which returns the locked row, and later calls ReleaseTheLock with the
 * same article and location. Updating rows is not allowed.
 */
using System;
using System.Collections.Generic;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Services.Source;
using SelroTro.Ogolne.Models.Inventory;
using System.Data;

namespace SelroTro.MotoDB.Remanent.Services
{
    public class PartialInventorySnapshotHandler : IDataOperations<InventoryPartial>, IDataOperationsExtension<InventoryPartial>, IDataUIOperationExtension<InventoryPartial>
    {
        private readonly PartialInventorySnapshotSource _service;
        private readonly PartialInventorySnapshotAdvancedActionSource _advancedService;
        public PartialInventorySnapshotHandler()
        {
            _service = new();
            _advancedService = new();
        }
        public void Add(InventoryPartial sourceData)=> _service.Add(sourceData);
        /// <summary>
        /// The same insert as the other Add, but on the caller's connection.
        /// </summary>
        public void Add(InventoryPartial sourceData, IDbConnection conn) => _service.Add(sourceData, conn);
        /// <summary>
        /// Always throws, because snapshot rows are only added or removed and never updated.
        /// </summary>
        public void Edit(InventoryPartial sourceData)=> throw new Exception("This table should not be updated");
        public List<InventoryPartial> GetAllPositionFromSnapShot(int warehouseID, int filia_id, string prefiks_indeks_rem)=> _service.GetAllPositionFromSnapShot(warehouseID, filia_id, prefiks_indeks_rem);
        public InventoryPartial[] GetAllPositions()=> _service.GetAllPositions();
        public List<InventoryPartial> GetPositions(List<InventoryPartial> ids)=> _service.GetPositions(ids);
        public InventoryPartial GetSinglePosition(int id)=> _service.GetSinglePosition(id);
        public InventoryPartial LockSnapShotForEditing(int wareHouseID, int articleID, decimal locationID, int userID)=> _advancedService.LockSnapShotForEditing(wareHouseID, articleID, locationID, userID);
        /// <summary>
        /// Passes back the integer the advanced source returns for the released lock.
        /// </summary>
        public int ReleaseTheLock(int art_id, decimal locationID)=> _advancedService.ReleaseTheLock(art_id, locationID);
        public void Remove(int[] id)=> _service.Remove(id);
        public List<SummaryPartialInvetory> SummaryPriceForArticle(int warehouseID)=> _service.SummaryPriceForArticle(warehouseID);
        /// <summary>
        /// conn defaults to null and is passed to the advanced source unchanged.
        /// </summary>
        public void RemovePartialSnapshot(int localisationId, IDbConnection conn = null) => _advancedService.RemovePartialSnapshot(localisationId, conn);
        public List<InventoryPartial> GetAllScanItems(decimal id, decimal locationID)
        {
            throw new NotImplementedException();
        }
        public bool RemoveScanArticle(int idScan) => _service.RemoveScanArticle(idScan);

        public KeyValuePair<char, int> GetStatus(int localizationId)
        {
            throw new NotImplementedException();
        }
    }
}
