/*
 * Order turns the request lines into items and a per-item map of the quantities still missing,
 * then goes through the branch's suppliers in priority order. For each supplier, Ask sends the
 * still-missing lines plus the order GUID to the first configured address that answers. ParseLine
 * then turns each answer line into a result, and its bought quantity is subtracted from that
 * item's remainder. Answer lines are matched to request lines by position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OnlineSuppliers.Dto;
using OnlineSuppliers.Structures.Interfaces;
using SelroTro.MotoDB.WSMotoKlientRef;

namespace OnlineSuppliers
{
    /// <summary>
    /// Orders a list of articles from the branch's online suppliers, in their order of priority: each supplier is asked
    /// (through its WSMotoKlient service, operation ZamowTowaryPH, address WS1 then WS2 of its configuration) for what is
    /// still missing, until everything is bought or no supplier is left.
    /// </summary>
    public class OnlineOrderPipeline
    {
        readonly int _branchId;
        readonly ISupplierPipelineDbConfiguration _pipeline;
        readonly ISupplierDbConfiguration _suppliers;
        readonly ISupplierArticleDbConfiguration _articles;
        readonly ISupplierLogger _logger;

        public OnlineOrderPipeline(int branchId, ISupplierPipelineDbConfiguration pipeline, ISupplierDbConfiguration suppliers,
            ISupplierArticleDbConfiguration articles, ISupplierLogger logger)
        {
            _branchId = branchId; _pipeline = pipeline; _suppliers = suppliers; _articles = articles; _logger = logger;
        }

        /// <param name="items">Request lines "number|quantity|target" and the closing "GUID|guid|G" line.</param>
        public OnlineOrderResult Order(IEnumerable<string> items)
        {
            var result = new OnlineOrderResult();
            // OnlineOrderItem does not override Equals, so the keys are item instances, and two
            // request lines with the same number stay separate entries.
            var missing = new Dictionary<OnlineOrderItem, decimal>();
            // Each line needs at least two fields; the third field is never read.
            foreach (var f in items.Select(l => l.Split('|')))
            {
                if (f[0].Equals("GUID", StringComparison.OrdinalIgnoreCase))
                {
                    // A GUID that cannot be parsed is replaced by a new one, and a later GUID line
                    // overwrites an earlier one.
                    result.MPOrderGuid = Guid.TryParse(f[1], out var g) ? g : Guid.NewGuid();
                    continue;
                }
                // The quantity is parsed with the invariant culture, so "1.5" is accepted while
                // "1,5" throws.
                var item = new OnlineOrderItem { CyvedorNumber = f[0], ProductId = _articles.GetPBRArticleId(f[0]),
                    QuantityOrdered = decimal.Parse(f[1], CultureInfo.InvariantCulture) };
                result.OrderItems.Add(item);
                // Lines with a zero or negative quantity stay in OrderItems but are never sent to
                // a supplier.
                if (item.QuantityOrdered > 0) missing[item] = item.QuantityOrdered;
            }
            if (result.MPOrderGuid == Guid.Empty) result.MPOrderGuid = Guid.NewGuid();
            // When nothing needs ordering, the method returns with Error still empty.
            if (missing.Count == 0) return result;

            // Distinct after OrderBy keeps each contractor only at its first, highest-priority
            // position.
            var suppliers = _pipeline.GetSuppliersForOrderPipeline(_branchId).OrderBy(s => s.OrderPriority).Select(s => s.ContractorId).Distinct().ToList();
            if (suppliers.Count == 0)
            {
                result.Error = "Brak dostawców online dla filii " + _branchId;
                return result;
            }
            foreach (int supplierId in suppliers)
            {
                // This list is rebuilt for each supplier. For example, if 5 are ordered and the
                // first supplier buys 3, only the remaining 2 go to the next supplier.
                var asked = missing.Where(m => m.Value > 0).Select(m => m.Key).ToList();
                if (asked.Count == 0) break;
                string[] answer = Ask(supplierId, asked.Select(i => i.CyvedorNumber + "|" + missing[i].ToString(CultureInfo.InvariantCulture) + "|F")
                    .Concat(new[] { "GUID|" + result.MPOrderGuid + "|G" }).ToArray());
                // Null means no address answered, and the same items are then asked of the next
                // supplier.
                if (answer == null) continue;
                // Extra answer lines are ignored. An item with no answer line keeps its remainder.
                for (int i = 0; i < asked.Count && i < answer.Length; i++)
                {
                    var r = ParseLine(answer[i], supplierId, asked[i]);
                    if (r == null) continue;
                    result.OrderItemsResult.Add(r);
                    missing[asked[i]] -= r.QuantityBuyed;
                }
            }
            return result;
        }

        string[] Ask(int supplierId, string[] request)
        {
            // A null configuration gives no addresses, so no call is made and null is returned.
            var cfg = _suppliers.GetSupplierConfigurationObject(supplierId, _branchId);
            foreach (var url in new[] { cfg?.WS1, cfg?.WS2 }.Where(u => !string.IsNullOrEmpty(u)))
            {
                try
                {
                    // The first address that answers without an exception wins; a failure is
                    // logged and the next address is tried.
                    using (var ws = new WSMotoKlient { Url = url })
                        return ws.ZamowTowaryPH(cfg.Fiks, cfg.Cyvedor, request);
                }
                catch (Exception ex)
                {
                    _logger.LogError(supplierId, "Order " + url, ex.Message);
                }
            }
            return null;
        }

        // A ZamowTowaryPH answer line: retail price|net price|VAT|quantity sold from stock|quantity ordered further|
        // still to order|sale unit[|replacement number|prefix|index|name]; anything else is an error text.
        OnlineOrderItemResult ParseLine(string line, int supplierId, OnlineOrderItem item)
        {
            // A null line becomes one empty field, is logged as an error, and yields null.
            var f = (line ?? "").Split('|');
            if (f.Length < 7 || !decimal.TryParse(f[3], NumberStyles.Number, CultureInfo.InvariantCulture, out var fromStock)
                || !decimal.TryParse(f[4], NumberStyles.Number, CultureInfo.InvariantCulture, out var ordered))
            {
                _logger.LogError(supplierId, "Order", item.CyvedorNumber + ": " + line);
                return null;
            }
            // If the net price cannot be parsed, it stays 0 and nothing is logged.
            decimal.TryParse(f[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var price);
            // QuantityBuyed adds stock and further-ordered quantities, so 2 and 1 give 3.
            // Replacement fields are filled only when the line has at least 11 fields.
            return new OnlineOrderItemResult
            {
                ContractorId = supplierId, ProductId = item.ProductId, CyvedorNumber = item.CyvedorNumber, PriceExclTax = price,
                QuantityBuyed = fromStock + ordered,
                ReplacerCyvedorNumber = f.Length >= 11 ? f[7] : null, ReplacerPrefiks = f.Length >= 11 ? f[8] : null,
                ReplacerIndeks = f.Length >= 11 ? f[9] : null, ReplacerName = f.Length >= 11 ? f[10] : null
            };
        }
    }
}
