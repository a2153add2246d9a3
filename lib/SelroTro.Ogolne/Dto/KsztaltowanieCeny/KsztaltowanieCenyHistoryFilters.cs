/*
 * Gives the date range, DateFrom to DateTo, used to filter the price-shaping history.
 */
namespace SelroTro.Ogolne.Dto.KsztaltowanieCeny
{
    public class KsztaltowanieCenyHistoryFilters
    {
        public System.DateTime DateFrom { get; set; }
        public System.DateTime DateTo { get; set; }
    }
}
