/*
 * Reads articles from the PostgreSQL article table for the price-shaping screens and joins each
 * one to its discount-tree assignment. Several queries work out the default margin an article
 * inherits from its price interval, rotation, subgroup or group, and compute a proposed selling
 * price from that margin. A tree position arrives as JSON and is deserialized to
 * DiscountTreePositionDTO. It then becomes one filter clause per level, plus a price range fetched
 * through PriceIntervalSource when an interval is set. Each method opens its own connection inside
 * using and maps rows with Dapper by column alias; on any error it logs the error and throws
 * DbOperationException.
 */
using System;
using System.Linq;
using Dapper;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Extensions;
using Newtonsoft.Json;
using Devart.Data.PostgreSql;
using System.Globalization;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;
using SelroTro.MotoDB.GrupyRabatowe.Services;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    public class ArticleSource
    {
        /// <summary>
        /// Error logger that every catch block writes to before it rethrows the failure as
        /// DbOperationException.
        /// </summary>
        private readonly SVLog _log;

        public ArticleSource()
        {
            _log = new SVLog();
        }

        /// <summary>
        /// Returns filtered articles together with their inherited default margin, proposed new
        /// price and position in the discount tree. The WHERE clause and its parameters come from
        /// the filters' CreateWhereArticleStatement. A price interval row matches only when its
        /// group, subgroup and rotation equal the article's and the purchase price lies in the
        /// half-open range PriceFrom &lt;= price &lt; PriceTO.
        /// </summary>
        public ArticleDTO[] GetArticles(FiltersDTO filters)
        {          
           decimal PriceModifier = 1 + filters.PriceModifier;
            // DefaultMargin takes the first non-null margin in the order price interval, rotation,
            // subgroup, group, and falls back to 0. NewPrice checks the levels in the same order,
            // but a level set to exactly 0 stops the search and keeps the base sales price; a zero
            // purchase price does the same. Otherwise NewPrice = round((margin + 100) * purchase /
            // 100 * :priceModifier, 2). For margin 20, purchase 50 and modifier 1.1, that is 120 *
            // 50 / 100 = 60, times 1.1 = 66.00, and the PriceModifier column shows (1.1 - 1) * 100
            // = 10.
            string query = $@"
                SELECT a.nazwa as Name, a.art_id as Id, a.prefiks as Prefix, a.indeks as Index, a.cena_bazowa as PurchasePrice, a.podstawowa_cena_zbytu as Price 
                ,CASE 
        	        WHEN pc.data->>'DefaultValue' IS NOT NULL THEN CAST(pc.data->>'DefaultValue' AS decimal)
        	        WHEN r.wartosc_domyslna IS NOT NULL THEN r.wartosc_domyslna
        	        WHEN sgr.domyslny_rabat  IS NOT NULL THEN sgr.domyslny_rabat 
        	        WHEN gr.domyslny_rabat  IS NOT NULL THEN gr.domyslny_rabat 
                    ELSE 0
                END AS DefaultMargin                 
                ,CASE 
        	       WHEN a.cena_bazowa = 0
        		        THEN podstawowa_cena_zbytu
        	        WHEN pc.data->>'DefaultValue' IS NOT NULL AND pc.data->>'DefaultValue' <> '0' 
                        THEN ROUND(((((CAST(pc.data->>'DefaultValue' AS decimal(9,2)) + 100) * a.cena_bazowa) / 100) * :priceModifier ), 2)
                    WHEN pc.data->>'DefaultValue' = '0' 
                        THEN podstawowa_cena_zbytu
        	        WHEN r.wartosc_domyslna IS NOT NULL AND r.wartosc_domyslna <> 0 
        		        THEN ROUND(((((r.wartosc_domyslna + 100) * a.cena_bazowa) / 100)  * :priceModifier ), 2)
                    WHEN r.wartosc_domyslna = 0 
                        THEN podstawowa_cena_zbytu
        	        WHEN sgr.domyslny_rabat IS NOT NULL AND sgr.domyslny_rabat <> 0
        		        THEN ROUND(((((sgr.domyslny_rabat + 100) * a.cena_bazowa) / 100)  * :priceModifier  ), 2)
        	        WHEN sgr.domyslny_rabat = 0
                        THEN podstawowa_cena_zbytu
        	        WHEN gr.domyslny_rabat IS NOT NULL AND gr.domyslny_rabat <> 0
        		        THEN ROUND(((((gr.domyslny_rabat + 100) * a.cena_bazowa) / 100)  * :priceModifier ), 2)
        	        WHEN gr.domyslny_rabat = 0
        		        THEN podstawowa_cena_zbytu
        	        ELSE a.podstawowa_cena_zbytu 
                END AS NewPrice,
                (:priceModifier-1)*100 as PriceModifier
                ,CONCAT_WS('>', gr.nazwa_grupy, sgr.nazwa_grupy, r.nazwa_rotacji, CONCAT_WS('<', pc.data->>'PriceFrom', pc.data->>'PriceTO')) AS DiscountPathToShow
                ,gr.gr_id AS DiscountGroup
				,sgr.gr_id AS SubGroup
				,r.rot_id AS Rotation
                ,pc.przedzial_cenowy_id AS PriceIntervals
               FROM mbiz.artykul as a
               LEFT JOIN mbiz.grupa_artykul ag ON a.art_id = ag.article_id
               LEFT JOIN mbiz.grupa_rabatowa gr ON gr.gr_id = CAST(ag.data->>'DiscountGroup' AS int)
               LEFT JOIN mbiz.grupa_rabatowa sgr ON sgr.gr_id = CAST(ag.data->>'SubGroup' AS int)
               LEFT JOIN mbiz.rotacja r ON r.rot_id = CAST(ag.data->>'Rotation' AS int)
               LEFT JOIN mbiz.przedzial_cenowy pc ON CAST(pc.data->>'DiscoutGroup' AS int) = CAST(ag.data->>'DiscountGroup' AS int)
       										        AND CAST(pc.data->>'SubGroup' AS int) = CAST(ag.data->>'SubGroup' AS int)
       										        AND CAST(pc.data->>'Rotation' AS int) = CAST(ag.data->>'Rotation' AS int)
                                                    AND CAST(pc.data->> 'PriceFrom' AS decimal) <= a.cena_bazowa
                                                    AND a.cena_bazowa < CAST(pc.data->> 'PriceTO' AS decimal)
               {filters.CreateWhereArticleStatement(out DynamicParameters param)}";

            try
            {
                using (var databaseConnection = new SVDBManager().GetConnectionPostG())
                {
                    // CreateWhereArticleStatement can leave param null, and in that case the query
                    // runs without a parameter object.
                    if (param != null)
                    {
                        return databaseConnection.Query<ArticleDTO>(query, param).ToArray();
                    }

                    return databaseConnection.Query<ArticleDTO>(query).ToArray();
                }                
            }
            catch (Exception ex)
            {
                // The exception is logged with a method name and a description, then replaced by a
                // DbOperationException that carries only its message.
                _log.ZapiszBlad("GetArticles", "Pobiera pozycje z tabeli artykul bazując na filtrze", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns articles assigned exactly to the discount-tree position passed as JSON,
        /// optionally limited to the ids in art_ids. A level greater than zero must match. A level
        /// of zero or less requires the article's entry to have that key missing or set to '0', so
        /// a group-only position leaves out articles that also have a subgroup or rotation.
        /// </summary>
        public ArticleDTO[] GetAssignedArticles(string position, int[] art_ids = null)
        {
            var newPosition = JsonConvert.DeserializeObject<DiscountTreePositionDTO>(position);

            string query = @"SELECT nazwa as Name, art_id as Id, prefiks as Prefix, indeks as Index, cena_bazowa as PurchasePrice, podstawowa_cena_zbytu as Price 
                                FROM artykul a
                                LEFT JOIN grupa_artykul ag ON a.art_id = ag.article_id
                                WHERE ag.article_id IS NOT NULL ";
            // The ids are integers, so they are joined straight into the IN list; for example, {3,
            // 7} gives IN (3,7).
            if (art_ids != null)
                query += "AND a.art_id IN (" + string
                    .Join(",", art_ids.Select(x => x.ToString()).ToArray()) + ") ";

            if (newPosition.DiscountGroup > 0)
                query += @"AND data ->> 'DiscountGroup' = :DiscountGroup  ";
            else
                query += @"AND (data ->> 'DiscountGroup' IS NULL OR data ->> 'DiscountGroup' = '0') ";

            if (newPosition.SubGroup > 0)
                query += @"AND data ->> 'SubGroup' = :SubGroup  ";
            else
                query += @"AND (data ->> 'SubGroup' IS NULL OR data ->> 'SubGroup' = '0') ";

            if (newPosition.Rotation > 0)
                query += @"AND data ->> 'Rotation' = :Rotation ";
            else
                query += @"AND (data ->> 'Rotation' IS NULL OR data ->> 'Rotation' = '0') ";

            // A set interval is loaded by id and its JSON data is deserialized. The bounds are
            // written with the invariant culture, so 12.5 appears as 12.5 and not as 12,5 under a
            // Polish culture, which keeps the SQL valid. The range is half-open: PriceFrom <=
            // price < PriceTO.
            if (newPosition.PriceIntervals > 0)
            {
                var priceIntervalSource = new PriceIntervalSource();
                var priceInterval = JsonConvert.DeserializeObject<ArticleGroupComboBoxServiceSource.PriceIntervals>(priceIntervalSource.GetPriceInterval(newPosition.PriceIntervals).data);
               

                query += @"AND " + priceInterval.PriceFrom.ToString(CultureInfo.InvariantCulture) + @" <= a.cena_bazowa ";
                query += @"AND a.cena_bazowa < " + priceInterval.PriceTO.ToString(CultureInfo.InvariantCulture);
            }

            try
            {
                using (var databaseConnection = new SVDBManager().GetConnectionPostG())
                {
                    // newPosition doubles as the parameter object, so Dapper binds :DiscountGroup,
                    // :SubGroup and :Rotation from its properties of the same names.
                    return databaseConnection.Query<ArticleDTO>(query, newPosition).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetArticles", "Pobiera pozycje z tabeli artykul bazując na filtrze", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns filtered articles that have no row in grupa_artykul, meaning they are assigned
        /// to no discount-tree position.
        /// </summary>
        public ArticleDTO[] GetNotAssignedArticles(FiltersDTO filters)
        {
            // The trailing AND relies on the filter statement already opening a WHERE clause. The
            // left join leaves article_id null exactly for unassigned articles.
            string query = $@"SELECT nazwa as Name, art_id as Id, prefiks as Prefix, indeks as Index, cena_bazowa as PurchasePrice, podstawowa_cena_zbytu as Price 
                                FROM artykul a
                                LEFT JOIN mbiz.grupa_artykul ag ON a.art_id = ag.article_id
                                {filters.CreateWhereArticleStatement(out DynamicParameters param)}
                                AND ag.article_id IS NULL";

            try
            {
                using (var databaseConnection = new SVDBManager().GetConnectionPostG())
                {
                    return databaseConnection.Query<ArticleDTO>(query, param).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetArticles", "Pobiera pozycje z tabeli artykul bazując na filtrze", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns price data for articles in warehouse warehouseID that sit exactly at the
        /// discount-tree position passed as JSON. The FIFO, last and average purchase prices come
        /// from the warehouse table. The position filters work as in GetAssignedArticles.
        /// </summary>
        public PriceDTO[] GetArticles(int[] articleID, int warehouseID, string position)
        {
            var newPosition = JsonConvert.DeserializeObject<DiscountTreePositionDTO>(position);
            string query = @"SELECT a.art_id as Id, a.art_id_org as IdOrg, a.prefiks as Prefix, a.indeks as Index, a.cena_bazowa as BasePrice, a.nazwa as Name, 
                a.podstawowa_cena_zbytu as BaseSalesPrice, m.cena_zakupu_fifo as SalesPriceFIFO, m.cena_zakupu_ostatnia as SalesPriceLast, m.cena_zakupu_srednia as SalesPriceAverage  
               FROM artykul as a
               LEFT JOIN magazyn as m ON (a.art_id = m.art_id)
               LEFT JOIN mbiz.grupa_artykul ag ON a.art_id = ag.article_id
               WHERE nr_magazynu = :warehouseID ";

            if (newPosition.DiscountGroup > 0)
                query += @"AND data ->> 'DiscountGroup' = :DiscountGroup  ";
            else
                query += @"AND (data ->> 'DiscountGroup' IS NULL OR data ->> 'DiscountGroup' = '0') ";

            if (newPosition.SubGroup > 0)
                query += @"AND data ->> 'SubGroup' = :SubGroup  ";
            else
                query += @"AND (data ->> 'SubGroup' IS NULL OR data ->> 'SubGroup' = '0') ";

            if (newPosition.Rotation > 0)
                query += @"AND data ->> 'Rotation' = :Rotation ";
            else
                query += @"AND (data ->> 'Rotation' IS NULL OR data ->> 'Rotation' = '0') ";

            // Uses the same half-open interval filter as GetAssignedArticles, with the bounds
            // written as invariant-culture decimals.
            if (newPosition.PriceIntervals > 0)
            {
                var priceIntervalSource = new PriceIntervalSource();
                var priceInterval = JsonConvert.DeserializeObject<ArticleGroupComboBoxServiceSource.PriceIntervals>(priceIntervalSource.GetPriceInterval(newPosition.PriceIntervals).data);
                query += @"AND " + priceInterval.PriceFrom.ToString(CultureInfo.InvariantCulture) + " <= a.cena_bazowa AND a.cena_bazowa < " + priceInterval.PriceTO.ToString(CultureInfo.InvariantCulture);
            }

            try
            {
                using (var databaseConnection = new SVDBManager().GetConnectionPostG())
                {
                    // The anonymous object supplies :warehouseID and the level values that the
                    // appended clauses refer to.
                    return databaseConnection.Query<PriceDTO>(query, new { warehouseID, newPosition.DiscountGroup, newPosition.SubGroup, newPosition.Rotation, newPosition.PriceIntervals }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetArticles", "Pobiera wszystkie pozycje z tabeli artykul, podano liste id", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns every article whose id occurs as ArticleID in the JSON data of grupa_artykul,
        /// with duplicates removed by DISTINCT.
        /// </summary>
        public ArticleDTO[] GetAllArticles(int warehouseID)
        {
            string query = $@"SELECT nazwa as Name, art_id as Id, prefiks as Prefix, indeks as Index, cena_bazowa as PurchasePrice, podstawowa_cena_zbytu as Price 
                                FROM artykul  
                                WHERE art_id IN (SELECT DISTINCT(CAST(data ->> 'ArticleID' as INTEGER)) FROM grupa_artykul);";

            try
            {
                using (var databaseConnection = new SVDBManager().GetConnectionPostG())
                {
                    return databaseConnection.Query<ArticleDTO>(query, new { warehouseID }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllArticles", $"Pobiera wszystkie pozycje z tabeli artykul po magazynie id= {warehouseID}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the distinct rotacja values of all articles, sorted.
        /// </summary>
        public string[] GetAllArticlesRotations()
        {
            string query = $@"SELECT DISTINCT(rotacja) FROM artykul order by rotacja";
                

            try
            {
                using (var databaseConnection = new SVDBManager().GetConnectionPostG())
                {
                    return databaseConnection.Query<string>(query).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllArticlesRotations", "Pobiera wszystkie rotacje z tabeli artykul", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the highest art_id in the article table as a single integer.
        /// </summary>
        public int GetArticlesNumber()
        {
            string query = $@"SELECT  max(art_id) FROM artykul";


            try
            {
                using (var databaseConnection = new SVDBManager().GetConnectionPostG())
                {
                    return databaseConnection.QuerySingle<int>(query);
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllArticlesRotations", "Pobiera wszystkie rotacje z tabeli artykul", ex);
                throw new DbOperationException(ex.Message);
            }
        }
    }
}
