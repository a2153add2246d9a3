/*
 * Inventory snapshot operations: reading positions by warehouse, filia_id and prefiks_indeks_rem,
 * locking and unlocking an article at a location, summarising prices per warehouse, and removing a
 * scan by id.
 */
using SelroTro.Ogolne.Models.Inventory;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Remanent.Abstract
{
    public interface IDataUIOperationExtension<T>
    {
        List<T> GetAllPositionFromSnapShot(int warehouseID, int filia_id, string prefiks_indeks_rem);
      
        InventoryPartial LockSnapShotForEditing(int wareHouseID, int articleID, decimal locationID, int userID);
        /// <summary>
        /// Release takes only the article and location, not the user id that LockSnapShotForEditing
        /// received.
        /// </summary>
        int ReleaseTheLock(int art_id, decimal locationID);
        /// <summary>
        /// metoda pobierajaca informacje o wariosci asortymentu 
        /// </summary>
        List<SummaryPartialInvetory> SummaryPriceForArticle(int warehouseID);
        bool RemoveScanArticle(int idScan);
    }
}
