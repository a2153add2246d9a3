/*
 * Pairs a location id with its dictionary entry, which stays null until matched.
 */
namespace SelroTro.MotoDB.Lokalizacje
{
    public class ArticleLocalization
    {
        public int LocalizationId { get; set; }

        public Localization Localization { get; set; }
    }
}
