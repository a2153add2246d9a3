/*
 * Pairs an ArtykulId with a Numer string. Both are plain settable properties.
 */
namespace SelroTro.MotoDB.Dtos
{
    public class ArtykulDodatkowyNumer
    {
        public int ArtykulId { get; set; }
        public string Numer { get; set; }
    }

}
