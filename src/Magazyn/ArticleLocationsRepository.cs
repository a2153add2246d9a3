/*
 * Reads and writes how much of an article is stored at each warehouse location, and records
 * location changes in a history. Query joins each article-location row to its location and has
 * Dapper split every row into two objects. SaveLocation inserts or updates one such row.
 * SaveNewLocationHistory writes a move record and then calls SaveLocationStateToHistory, which
 * looks up the default location and hands the quantity change to HistoriaLokalizacji. All methods
 * share the one injected connection.
 */
using System.Data;
using System.Linq;
using Dapper;
using SelroTro.Ogolne.Extensions;
using DalraRo.Depot.Definitions.Dto;
using DalraRo.Depot.Definitions.Repositories;

namespace SelroTro.MotoDB.Magazyn
{
    public class ArticleLocationsRepository: IArticleLocationRepository
    {
        private readonly IDbConnection _dbConnection;

        public ArticleLocationsRepository(IDbConnection dbConnection) {
            _dbConnection = dbConnection;
        }
        
        /// <summary>
        /// Returns every location row for one article-depot id, each with its DepotLocation filled
        /// in. An id with no rows gives an empty array.
        /// </summary>
        public ArticleDepotLocationDto[] Query(int articleDepotId)
        {
            // Column order matters here. Dapper splits each row at the first column named Id by
            // default, so the columns from sl.lokalizacja_id onward map to DepotLocationDto and
            // the earlier ones to ArticleDepotLocationDto. The comparisons with 'T' turn the
            // stored flag columns into booleans.
            var sqlQuery =
                @"select 
  ml.art_id as ArticleId
, ml.mag_id as ArticleDepotId
, ml.stan_calkowity as Quantity
, ml.domyslna = 'T' as IsDefault
, sl.lokalizacja_id as Id
, sl.nazwa as Name
, sl.lada = 'T' as IsShopCounter
, sl.komis = 'T' as IsCommission
, sl.komis_temp = 'T' as IsTemporaryCommission
, sl.zwroty = 'T' as IsReturns
                 from
				mag_lokalizacja ml 
                join s_lokalizacja sl on ml.lokalizacja_id = sl.lokalizacja_id
                    and ml.mag_id = :articleDepotId";
            
            return _dbConnection.Query<ArticleDepotLocationDto, DepotLocationDto, ArticleDepotLocationDto>(
                sqlQuery, 
                (articleLocation, location) =>  {
                    articleLocation.DepotLocation = location;
                    return articleLocation;
                }, new { articleDepotId }).ToArray();
        }

        /// <summary>
        /// Upserts by the pair of location and article-depot. A new pair has all five columns
        /// inserted. An existing pair has only its quantity overwritten, so its stored default flag
        /// and article id stay as they were.
        /// </summary>
        public void SaveLocation(ArticleDepotLocationDto articleDepotLocation) {
            
            _dbConnection.Execute(
                @"insert into mag_lokalizacja as d(lokalizacja_id, mag_id, art_id, stan_Calkowity, domyslna)
				values( :locationId, :articleDepotId, :articleId, :quantity, :isDefault) 
				on conflict(lokalizacja_id, mag_id) do update set stan_calkowity =  excluded.stan_calkowity",
                new
                {
                    LocationId = articleDepotLocation.DepotLocation.Id,
                    articleDepotLocation.ArticleDepotId,
                    articleDepotLocation.ArticleId,
                    articleDepotLocation.Quantity,
                    IsDefault = articleDepotLocation.IsDefault.ToDbBool()
                });
        }

        /// <summary>
        /// Writes a history row for a move into a new location; sourceLocationId is null when there
        /// is no previous location. It then logs the quantity as changing from 0 to the current
        /// quantity, so a location given 5 units is recorded as 0 to 5.
        /// </summary>
        public void SaveNewLocationHistory(ArticleDepotLocationDto articleDepotLocation, int userId,
            int? sourceLocationId = null) {
            // The default-location column takes the depot's first location flagged 'T' as default,
            // or null when none is flagged. The change date comes from the local clock.
            _dbConnection.Execute(
                @"insert into historia_lokalizacji_artykulu as d(artykul_id, magazyn_id, uzytkownik_id, poprzednia_lokalizacja_id, nowa_lokalizacja_id, lokalizacja_domyslna_id, data_zmiany)
				                        values( 
                                            :articleId, 
                                            :articleDepotId, 
                                            :userId, 
                                            :sourceLocationId, 
                                            :locationId, 
				                            (case when (select lokalizacja_id from mag_lokalizacja where mag_id = :articleDepotId and domyslna = 'T' limit 1) is not null then (select lokalizacja_id from mag_lokalizacja where mag_id = :articleDepotId and domyslna = 'T' limit 1) else null end),  
                                            :date)",
                new
                {
                    articleDepotLocation.ArticleId,
                    articleDepotLocation.ArticleDepotId,
                    userId,
                    sourceLocationId,
                    locationId = articleDepotLocation.DepotLocation.Id,
                    date = System.DateTime.Now
                });
            
            SaveLocationStateToHistory(articleDepotLocation, userId, previousQuantity: 0);
        }

        /// <summary>
        /// Looks up the depot's default location and passes it to HistoriaLokalizacji together with
        /// the old and new quantity and the current local time. QuerySingleOrDefault yields 0 when
        /// no location is flagged as default and throws when more than one is.
        /// </summary>
        public void SaveLocationStateToHistory(ArticleDepotLocationDto articleDepotLocation, int userId, decimal previousQuantity) {
            var defaultLocationSql = 
                @"select ml.lokalizacja_id from mag_lokalizacja ml where ml.mag_id = :ArticleDepotId and ml.domyslna = 'T'";
            
            var defaultLocationId = _dbConnection.QuerySingleOrDefault<int>(defaultLocationSql, new {articleDepotLocation.ArticleDepotId});

            var historiaLokalizacji = new HistoriaLokalizacji();

            historiaLokalizacji.SaveHistoryOfArticlesLocalizationAndCount(_dbConnection as Devart.Data.PostgreSql.PgSqlConnection,
                articleDepotLocation.ArticleId, articleDepotLocation.ArticleDepotId, userId,
                articleDepotLocation.DepotLocation.Id, defaultLocationId, previousQuantity, articleDepotLocation.Quantity, System.DateTime.Now, LocationHistoryStatus.Default);
        }
    }
}
