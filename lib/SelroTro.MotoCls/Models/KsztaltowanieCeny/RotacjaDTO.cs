/*
 * Plain holder of one rotation row: id, group id, name and default value.
 */
namespace SelroTro.MotoCls.Models.KsztaltowanieCeny
{
    /// <summary>Row of rotacja.</summary>
    public class RotacjaDTO
    {
        public int rot_id { get; set; }
        public int grupa_id { get; set; }
        public string nazwa_rotacji { get; set; }
        public decimal wartosc_domyslna { get; set; }
    }
}
