/*
 * Receives the two sums that LoadOrderWorth aliases as TotalWorth and TotalCost.
 */
namespace SelroTro.MotoDB.Orders.Repositories.Queries
{
    public class OrderWorthResult
    {
        public decimal TotalWorth { get; set; }
        public decimal TotalCost { get; set; }
    }
}
