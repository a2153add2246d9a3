/*
 * Identifies one payment made against a debt, by id only.
 */
namespace SelroTro.MotoDB.Import
{
    public class DebtPayment
    {
        public int Id { get; set; }
    }
}
