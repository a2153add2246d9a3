using SelroTro.Ogolne.Models.Inventory;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Remanent.Abstract
{
    /// <summary>
    /// Operations that take a caller-supplied connection.
    /// </summary>
    public interface IDataOperationsExtension<T>
    {
        void Add(T sourceData, System.Data.IDbConnection conn);
        /// <summary>
        /// Drops the partial snapshot of one location, on the caller's connection when one is given.
        /// </summary>
        void RemovePartialSnapshot(int localisationId, System.Data.IDbConnection conn = null);
    }

    /// <summary>
    /// Generic data operations for inventory positions.
    /// </summary>
    public interface IDataOperations<T>
    {
        void Add(T sourceData);

        void Edit(T sourceData);

        /// <summary>
        /// Removes several ids in one call.
        /// </summary>
        void Remove(int[] id);

        T[] GetAllPositions();

        List<T> GetPositions(List<InventoryPartial> id);

        T GetSinglePosition(int id);

        /// <summary>
        /// The ids are decimals, so location ids are not limited to integers.
        /// </summary>
        List<T> GetAllScanItems(decimal id, decimal locationID);

        /// <summary>
        /// Returns a status character paired with an int.
        /// </summary>
        KeyValuePair<char, int> GetStatus(int localizationId);
    }
}
