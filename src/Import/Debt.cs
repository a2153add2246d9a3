/*
 * Debt fields that payment removal compares: id, value and amount paid.
 */
namespace SelroTro.MotoDB.Import
{
    public class Debt
    {
        public int Id { get; set; }
        public decimal AmountOfMoneyPayed { get; set; }
        public decimal DebtValue { get; set; }
    }
}
