using System;
namespace SelroTro.Ogolne.Slowniki.Models
{
    /// <summary>A tree position of a contractor with its "default value for subgroups" flag.</summary>
    public class DiscoutGroupOption
    {
        public DiscoutGroupOption(object position, object forAllSubgroups)
        {
            Position = DiscoutGroupsUnit.DiscoutGroupPosition.CreateFromDynamic(position);
            ForAllSubgroups = Convert.ToString(forAllSubgroups) == "T";
        }
    
        public DiscoutGroupsUnit.DiscoutGroupPosition Position { get; set; }
        public bool ForAllSubgroups { get; set; }
    }
}
