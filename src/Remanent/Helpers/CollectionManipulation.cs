/*
 * Compares two quantity maps keyed by integer id, a snapshot and a scan, and returns only the ids
 * whose quantities differ, each paired with the scan value minus the snapshot value.
 */
using SelroTro.Ogolne.Models.Inventory;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Remanent.Helpers
{
    public static class CollectionManipulation
    {
        public static Dictionary<int, decimal> GetDifferencesBetweenDictionaries(IDictionary<int, decimal> snap, IDictionary<int, decimal> scan)
        {
            Dictionary<int, decimal> differenceResult = new Dictionary<int, decimal>();
            
            // Example: snap {1:5, 2:3} and scan {1:7, 3:4} give {1:2, 2:-3, 3:4}. An id found on
            // only one side is treated as zero on the other side, and ids with equal quantities
            // are left out.
            foreach (var item in snap)
            {
                if (scan.TryGetValue(item.Key, out decimal scanValue))
                {
                    if (item.Value != scanValue)
                    {
                        differenceResult.Add(item.Key, scanValue - item.Value);
                    }
                }
                else
                {
                    differenceResult.Add(item.Key, -item.Value);
                }
            }
            foreach (var item in scan)
            {
                if (!snap.ContainsKey(item.Key))
                {
                    differenceResult.Add(item.Key, item.Value);
                }
            }

            return differenceResult;
        }
    }
}
