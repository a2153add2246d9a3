/*
 * Helpers that prepare documents and shipments for an update. They pick the documents flagged for
 * update and give them a final date and route from the contractor's shipments. They also read a
 * shipment id, build a shipment label and check whether any "Wz" document needs updating.
 */
using SelroTro.MotoDB.LogisticMinimum.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace SelroTro.MotoDB.LogisticMinimum.Helpers
{
    public static class CollectionHelper
    {
        public static List<MLDocument> MergeListBeforeMLUpdate(List<MLDocument> source, ref MLContractor contractor)
        {
            // Every selected document gets the RouteId of its own delivery, or the first route's when
            // none matches; with no routes, sh is null and any selected document throws.
            var sh = contractor.Shipments.FirstOrDefault();

            var resultList = new List<MLDocument>();

            // Only documents that have an expected shipping date and are flagged ShouldBeUpdated
            // are returned. The others are left unchanged and dropped from the result.
            foreach (var one in source)
            {
                if (one.ExpectedShippingDate.HasValue && one.ShouldBeUpdated)
                {
                    one.FinalDate = one.ExpectedShippingDate;

                    one.FinalRouteId = one.CurrentDeliveryId;
                    one.FinalRouteId = (contractor.Shipments.FirstOrDefault(s => s.DeliveryId == one.CurrentDeliveryId) ?? sh).RouteId;

                    resultList.Add(one);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Returns the DeliveryId of the list's first element; an empty list makes the indexer
        /// throw.
        /// </summary>
        internal static int GetNextShipmentId(List<DeliveryDTO> shipments)
        {
            return shipments[0].DeliveryId;
        }

        public static string GetShipmentName(DeliveryDTO sh)
        {
            if(sh == null)
            {
                return string.Empty;
            }

            // Only the first five characters of MyTimeout are used: "abcdefg" gives "abcde". A
            // MyTimeout shorter than five characters, or a null one, throws here.
            return $"{sh.RouteSymbol} {sh.MyTimeout.Substring(0, 5)} {sh.DeliveryName}";
        }

        public static bool GetDocumentsReadyForUpdate(List<MLDocument> docs)
        {
            bool temp = false;

            // Contains is case-sensitive, so "wz" in a name does not match.
            var facDocs = docs.Where(w => w.DocumentName != null && w.DocumentName.Contains("Wz")).ToList();

            if (facDocs != null && facDocs.Any()) {
                // True only if at least one document whose name contains "Wz" is flagged for
                // update. An empty list, or a list with no such names, gives false.
                temp = facDocs.Any(a => a != null && a.ShouldBeUpdated);
            }

            return temp;
        }

    }
}
