/*
 * Chooses a return location for positions on commission documents. An article location flagged as
 * temporary return is preferred. Otherwise the warehouse dictionary supplies its first
 * temporary-return location, and failing that, the article's first commission location is used.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Lokalizacje
{
    public class WarehouseReturnsCommissionLocalization : IWarehouseReturnsLocalization
    {
        private readonly List<Localization> lokalizacje;
        private readonly List<ArticleLocalization> articlelok;

        public WarehouseReturnsCommissionLocalization(
            List<Localization> lokalizacje, 
            List<ArticleLocalization> articlelok)
        {
            this.lokalizacje = lokalizacje;
            this.articlelok = articlelok;
        }

        public Localization GetWarehouseArticleReturnsLocalization()
        {
            // Skips an article location that has no dictionary match, because Localization is null
            // then.
            return 
                articlelok.FirstOrDefault(a => a.Localization?.WarehouseTemporaryReturn == true)
                ?.Localization;
        }

        /// <summary>
        /// The first match wins, so dictionary order decides between several temporary-return
        /// locations. The fallback searches the article's own linked locations, not the dictionary.
        /// </summary>
        public Localization DesignateWarehouseArticleReturnsLocalization(int warehouseNumber)
        {
            var localization =
                lokalizacje.FirstOrDefault(l => 
                    l.WarehouseNumber == warehouseNumber 
                    && l.WarehouseTemporaryReturn);

            // The fallback can still return null; GetLocalization then books no location.
            if (localization == null)
            {
                localization =
                    articlelok
                        .FirstOrDefault(a => a.Localization?.Commision == true)
                        ?.Localization;
            }

            return localization;
        }
    }
}
