namespace SelroTro.Ogolne.Models
{
    /// <summary>A price-shaping tree position with its full dotted name, for choosing an article's group.</summary>
    public class USGrupaRabatowaOnView
    {
        public SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit.DiscoutGroupPosition Position { get; set; }
        public string FullName { get; set; }
    }
}
