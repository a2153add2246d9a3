/*
 * Row model for a warehouse document joined with its delivery record. GetUnshippedDocuments fills
 * it through column aliases that match these property names.
 */
using System;

namespace SelroTro.MotoDB.LogisticMinimum.Models
{
    public class MLDocument
    {
        public int DocumentId { get; set; }
        public string DocumentName { get; set; }
        public decimal GrossValue { get; set; }
        public decimal NetValue { get; set; }
        public int CurrentRouteId { get; set; }
        public int CurrentDeliveryId { get; set; }
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Nullable because the joined delivery columns may hold NULL. MergeListBeforeMLUpdate sets
        /// these values before SaveFinalDateAndRoute writes them.
        /// </summary>
        public int? FinalRouteId { get; set; }
        public DateTime? FinalDate { get; set; }
        public DateTime? ExpectedShippingDate { get; set; }
        public bool ShouldBeUpdated { get; set; }

    }
}
