using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Lokalizacje
{
    /// <summary>
    /// For commission documents: prefers the article's temporary-return location, then the
    /// warehouse's temporary-return location, then the article's commission location.
    /// </summary>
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
            // Throws if an article location has no dictionary match, because Localization is null
            // then.
            return 
                articlelok.FirstOrDefault(a => a.Localization.WarehouseTemporaryReturn)
                ?.Localization;
        }

        public Localization DesignateWarehouseArticleReturnsLocalization(int warehouseNumber)
        {
            var localization =
                lokalizacje.FirstOrDefault(l => 
                    l.WarehouseNumber == warehouseNumber 
                    && l.WarehouseTemporaryReturn);

            // The fallback can still return null, which GetLocalization dereferences without a
            // check.
            if (localization == null)
            {
                localization =
                    articlelok
                        .FirstOrDefault(a => a.Localization.Commision)
                        ?.Localization;
            }

            return localization;
        }
    }
}
