/*
 * Compares expected and scanned quantities, both keyed by article id, and returns only the
 * articles whose counts differ.
 */
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.Ogolne.Models.Inventory;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Remanent.Helpers
{
    public static class MathematicOperations
    {
        /// <summary>
        /// If either dictionary is null or empty, the result is empty, even when the other one has
        /// entries.
        /// </summary>
        public static Dictionary<int, double> ReturnInvalidArticlesCount(Dictionary<int, double> snapshot, Dictionary<int, double> scanned)
        {
            Dictionary<int, double> result = new Dictionary<int, double>();
            if (snapshot == null || snapshot.Any() == false || scanned == null || scanned.Any() == false)
            {
                return result;
            }
            foreach (KeyValuePair<int, double> item in (Dictionary<int, double>)snapshot)
            {
                double scannedAmount;
                if (scanned.TryGetValue(item.Key, out scannedAmount) == true)
                {
                    // Values are compared exactly as doubles, so any non-zero difference is
                    // reported as snapshot minus scanned.
                    var diff = item.Value - scannedAmount;
                    if (diff != 0)
                    {
                        result.Add(item.Key, diff);
                    }
                }
                else
                {
                    result.Add(item.Key, item.Value);
                }
            }
            // Keys that were scanned but are not in the snapshot keep their scanned value as a
            // positive number. For example, snapshot {1:5, 2:3} and scanned {1:4, 3:2} give {1:1,
            // 2:3, 3:2}.
            var notExist = scanned.Where(w => !snapshot.Any(a => a.Key == w.Key));
            if (notExist != null && notExist.Any())
            {
                notExist.ToList().ForEach(f =>
                {
                    result.Add(f.Key, f.Value);
                });
            }
            return result;
        }
    }
}
