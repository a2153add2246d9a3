/*
 * Reads and maintains InventoryLocalisationStatus records for all localisations, one localisation
 * or one warehouse, and supports create, edit, finishing by document and removal.
 * RemoveLocalisationStatus and one Edit overload run on an IDbConnection that the caller supplies.
 */
using SelroTro.Ogolne.Models.Inventory;
using System.Data;

namespace SelroTro.MotoDB.Remanent.Abstract
{
    public interface IPartialInventoryLocalisationStatusHandler
    {
        InventoryLocalisationStatus[] GetLocalisationStatus();

        InventoryLocalisationStatus GetSingleLocalisationStatus(int localisationId);

        InventoryLocalisationStatus[] GetWarehouseLocalisationsStatuses(int warehouseId);

        void Create(InventoryLocalisationStatus s);

        void Edit(InventoryLocalisation s);

        void RemoveBFinisedLocalization();

        void SetFinisedStatusByDocument(int ids);

        void RemoveLocalisationStatus(int localisation, IDbConnection conn);

        void Edit(InventoryLocalisation inventory, IDbConnection conn);
    }
}
