/*
 * Holds an order line as LoadLines reads it and answers release questions from the ordered and
 * accomplished quantities.
 */
namespace SelroTro.MotoDB.Orders.Models
{
    public class OrderLine
    {
        public int OrderId { get; set; }
        public int OrderLineId { get; set; }
        public int ArticleId { get; set; }
        public int OrderedQuantity { get; set; }
        public decimal ArticlePrice { get; set; }
        public decimal AccomplishedQuantity { get; set; }
        public int Status { get; set; }
        public decimal TargetedQuantity { get; set; }

        public bool NotYetReleased()
        {
            return AccomplishedQuantity == 0;
        }

        /// <summary>
        /// True only for a partial release: ordered 10 and accomplished 4 gives true, while
        /// accomplished 0 or 10 gives false.
        /// </summary>
        public bool IsIncompletedRelease()
        {
            return OrderedQuantity > AccomplishedQuantity && !NotYetReleased();
        }

        public decimal QuantityToDeliver()
        {
            // The result can be negative; for example, ordered 10 and accomplished 12 gives -2.
            return (decimal) OrderedQuantity - AccomplishedQuantity;
        }

        public enum OrderLineStatus
        {
            Cancelled = -1,
            Ordered = 0,
            New = 1
        }
    }
}
