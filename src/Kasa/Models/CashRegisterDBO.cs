/*
 * Cash register row shape with an integer id and a name.
 */
namespace SelroTro.MotoDB.Kasa.Models
{
    public class CashRegisterDBO
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
