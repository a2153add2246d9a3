/*
 * Input to UpdateOrderWorth: TotalWorth goes to wartosc and TotalCost to netto.
 */
namespace SelroTro.MotoDB.Orders.Entities
{
    public class OrderWorthEntity
    {
        public int  OrderId { get; set; }
        public decimal TotalWorth { get; set; }
        public decimal TotalCost { get; set; }
    }
}
