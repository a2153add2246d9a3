/*
 * Carries one order line to OrderRepository; InsertLine writes TargetedQuantity as ilosc, and only
 * UpdateLine also writes OrderedQuantity and finds the row by OrderLineId.
 */
namespace SelroTro.MotoDB.Orders.Entities
{
    public class OrderLineEntity
    {
        public int          OrderLineId { get; set; }
        public int          OrderId { get; set; }
        public int          ArticleId { get; set; }
        public decimal      ArticlePrice { get; set; }
        public decimal      TargetedQuantity { get; set; }
        public decimal      OrderedQuantity { get; set; }
        public int          OrderLineStatus { get; set; }
    }
}
