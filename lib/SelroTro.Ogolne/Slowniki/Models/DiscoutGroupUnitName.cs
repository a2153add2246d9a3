namespace SelroTro.Ogolne.Slowniki.Models
{
    /// <summary>A dictionary entry together with the name shown for its tree position.</summary>
    public class DiscoutGroupUnitName
    {
        public DiscoutGroupsUnit DiscoutGroupsUnit { get; set; }
        public string Name { get; set; }
    }
}
