/*
 * Chooses a return location for positions not on commission documents. It takes the first article
 * location whose dictionary entry is flagged for returns, or else the first such location in the
 * warehouse dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Lokalizacje
{
    public class WarehouseReturnsStandardLocalization : IWarehouseReturnsLocalization
    {
        private readonly List<Localization> lokalicacje;
        private readonly List<ArticleLocalization> articlelok;

        public WarehouseReturnsStandardLocalization(
            List<Localization> lokalicacje,
            List<ArticleLocalization> articlelok)
        {
            this.lokalicacje = lokalicacje;
            this.articlelok = articlelok;
        }
        public Localization GetWarehouseArticleReturnsLocalization()
        {
            return
                articlelok.FirstOrDefault(a => a.Localization != null && a.Localization.WarehouseReturn)
                    ?.Localization;
        }

        /// <summary>
        /// Returns null when the warehouse has no return-flagged location, and GetLocalization then
        /// books nothing.
        /// </summary>
        public Localization DesignateWarehouseArticleReturnsLocalization(int warehousNumber)
        {
            return
                lokalicacje.FirstOrDefault(l => l.WarehouseNumber == warehousNumber && l.WarehouseReturn);
        }
    }
}
