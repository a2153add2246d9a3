/*
 * Books a returned quantity onto a warehouse location and reports where it went.
 * UpdateWarehouseReturnsLocalization loads the position's facts according to its data source and
 * checks that the position qualifies. GetLocalization then picks a location through a commission
 * or standard strategy, and the repository adds the quantity and writes history. GetLocalization
 * first looks for a location already linked to the article. Only when none fits does it designate
 * one from the warehouse dictionary and link it to the article. All writes use the caller's
 * connection, while the dictionaries are read on connections the repository opens itself.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls;
using SelroTro.MotoDB.Lokalizacje.Repository;

namespace SelroTro.MotoDB.Lokalizacje
{
    public class WarehouseReturnsLocalization
    {
        private WarehouseReturnsLocalizationRepo _repo;

        /// <summary>
        /// When true, a position qualifies only if a quantity above zero has been scanned for it.
        /// The value is fixed per instance.
        /// </summary>
        private readonly bool _positionScanRequired;

        public WarehouseReturnsLocalization(bool positionScanRequired)
        {
            _repo = new WarehouseReturnsLocalizationRepo();

            _positionScanRequired = positionScanRequired;
        }

        /// <summary>
        /// Returns null when the position is a deposit article, the warehouse has no terminal
        /// handling, a required scan is missing, or no return location can be designated.
        /// </summary>
        public LokalizacjaZwroty UpdateWarehouseReturnsLocalization(
            PositionDataSource positionDataSource,
            decimal quantity,
            PgSqlConnection conn,
            int userId)
        {
            // The data source decides which of the three position queries runs; a query that finds
            // no single row throws out of this method.
            PositionParam pozycja = ZwrocDanePozycji(positionDataSource, conn);

            if(CzyObslugaLokalizacji(pozycja))
            {
                LokalizationParam param = GetLocalization(pozycja, conn, userId);

                if (param == null)
                {
                    return null;
                }

                LokalizationParam param1 = new LokalizationParam(param.WarehouseId, param.LocalizationID, param.LocalizationName, param.WarehouseNumber);

                // Adds the quantity to the chosen location and records the resulting stock. For a
                // newly designated location, this follows the zero-stock link made in
                // GetLocalization.
                _repo.AktualizujLokalizacje(conn, param1, quantity, userId);

                // The result echoes the position's prefix and index with the booked quantity and
                // the location name.
                return new LokalizacjaZwroty(pozycja.Prefix, pozycja.Index, quantity, param1.LocalizationName);
            }

            return null;
        }

        /// <summary>
        /// An article position uses only the sale id; both delivery sources pass the delivery and
        /// sale ids. Any other source value yields null.
        /// </summary>
        private PositionParam ZwrocDanePozycji(PositionDataSource positionDataSource, PgSqlConnection conn)
        {
            switch (positionDataSource.positionSource)
            {
                case ZrodloDanychPozycji.PozycjaArtykulu:
                    return _repo.ZwrocParametryPozycjiArtykulu(positionDataSource.salesPositionId, conn);
                case ZrodloDanychPozycji.PozycjaDostawaWskazana:
                    return _repo.ZwrocParametryPozycjiArtykuluDostawaWskazana(positionDataSource.deliveryPositoinId, positionDataSource.salesPositionId, conn);
                case ZrodloDanychPozycji.PozycjaDostawaZrodlo:
                    return _repo.ZwrocParametryPozycjiArtykuluDostawaZrodloPz(positionDataSource.deliveryPositoinId, positionDataSource.salesPositionId, conn);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Besides choosing, this writes: when it designates a location, it links that location to
        /// the article on conn, even if the caller never books stock afterwards.
        /// </summary>
        public LokalizationParam GetLocalization(PositionParam positionParam, PgSqlConnection conn, int userId)
        {
            List<Localization> localizations = _repo.ZwrocSlownikLokalizacji(positionParam.WarehouseNumber);
            List<ArticleLocalization> articleLocalizations = ZwrocLokalizacjeArtykulu(positionParam.ArticleId, positionParam.WarehouseId, localizations);

            // The document type picks the strategy. Commission documents use the temporary-return
            // and commission flags, and all others use the return flag.
            IWarehouseReturnsLocalization warehouseReturnsLocalization =
                positionParam.Commission ?
                    (IWarehouseReturnsLocalization) new WarehouseReturnsCommissionLocalization(localizations,
                        articleLocalizations)
                    : new WarehouseReturnsStandardLocalization(localizations, articleLocalizations);

            var localiztion = warehouseReturnsLocalization.GetWarehouseArticleReturnsLocalization();

            if (localiztion == null)
            {
                localiztion = warehouseReturnsLocalization.DesignateWarehouseArticleReturnsLocalization(positionParam.WarehouseNumber);
                if (localiztion == null)
                {
                    return null;
                }
                // A newly designated location is linked to the article with zero stock before the
                // update adds the quantity.
                ZapiszLokalizacjeDlaArtykulu(localiztion.Id, positionParam.ArticleId, positionParam.WarehouseId, userId, conn);
            }

            return new LokalizationParam(positionParam.WarehouseId, localiztion.Id, localiztion.Name, positionParam.WarehouseNumber);
        }


        /// <summary>
        /// True only for a non-deposit article in a warehouse that SprawdzObslugeTerminali reports
        /// as terminal-handled, and, when scans are required, only with ScannedQuantity above zero.
        /// Deposit is tested first, so deposits skip the terminal check. Example: with a scan
        /// required and quantity 0, the result is false.
        /// </summary>
        private bool CzyObslugaLokalizacji(PositionParam positionParam)
        {
            if (!positionParam.Deposit
                && new SVInne().SprawdzObslugeTerminali(positionParam.WarehouseNumber))
            {
                if (!_positionScanRequired)
                {
                    return true;
                }

                if (positionParam.ScannedPossiton)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Links the location to the article with stock decimal.Zero through SVMagazyn, on the
        /// caller's connection.
        /// </summary>
        private void ZapiszLokalizacjeDlaArtykulu(int lokalizacja_id, int articleId, int warehouseId, int userId, PgSqlConnection conn)
        {
            SVMagazyn sv = new SVMagazyn();
            sv.DodajLokalizacjaDoArtykulu(articleId, lokalizacja_id, warehouseId, decimal.Zero, conn, userId);
        }

        /// <summary>
        /// Attaches dictionary entries to the article's location rows by id. A row whose id is not
        /// in the dictionary keeps a null Localization, which both strategies skip.
        /// </summary>
        public List<ArticleLocalization> ZwrocLokalizacjeArtykulu(int articleId, int warehouseId, List<Localization> localizations)
        {
            List<ArticleLocalization> articleLocalizations = _repo.ZwrocSlownikLokalizacjiArtykulu(articleId, warehouseId);

            articleLocalizations.ForEach(artLok =>
            {
                artLok.Localization = localizations
                    .FirstOrDefault(x => x.Id == artLok.LocalizationId);
            });

            return articleLocalizations;
        }
    }
}
