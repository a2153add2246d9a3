/*
 * Plain holder of a discount subgroup: its id, parent id, name, default discount and a new-row
 * flag.
 */
namespace SelroTro.MotoCls.Models.KsztaltowanieCeny
{
    /// <summary>Row of grupa_rabatowa seen as a subgroup.</summary>
    public class PodgrupaRabatowaDTO
    {
        public int gr_id { get; set; }
        public int rodzic_id { get; set; }
        public string nazwa_grupy { get; set; }
        public decimal domyslny_rabat { get; set; }
        public bool czy_nowa { get; set; }
    }
}
