using DalraRo.Depot.Definitions.Dto;

namespace ProfiBiznesRynkowy.Depot.Extensions
{
    public static class DepotLocationExtensions
    {
        /// <summary>Only commission goods may lie on a commission or temporary-commission location.</summary>
        public static bool IsCommissionOnly(this DepotLocationDto location)
        {
            return location != null && (location.IsCommission || location.IsTemporaryCommission);
        }
    }
}
