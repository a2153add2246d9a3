using System;
using System.Collections.Generic;

namespace OnlineSuppliers.Dto
{
    /// <summary>Outcome of OnlineOrderPipeline.Order: Error is empty when the order could be placed.</summary>
    public class OnlineOrderResult
    {
        public string Error { get; set; } = string.Empty;
        public Guid MPOrderGuid { get; set; }
        public List<OnlineOrderItem> OrderItems { get; } = new List<OnlineOrderItem>();
        public List<OnlineOrderItemResult> OrderItemsResult { get; } = new List<OnlineOrderItemResult>();
    }
}
