/*
 * Loads one warehouse location by id and turns its 'T' flag columns into booleans.
 */
using System.Data;
using Dapper;
using DalraRo.Depot.Definitions.Dto;
using DalraRo.Depot.Definitions.Repositories;

namespace SelroTro.MotoDB.Magazyn
{
    public class DepotLocationRepository: IDepotLocationRepository
    {
        private readonly IDbConnection _dbConnection;

        public DepotLocationRepository(IDbConnection dbConnection) {
            _dbConnection = dbConnection;
        }
        /// <summary>
        /// Returns null when no location has the given id. Only one row per id is expected, because
        /// QuerySingleOrDefault throws if there is more than one.
        /// </summary>
        public DepotLocationDto Query(int locationId) {
            var sql =
                @"select 
				    lokalizacja_id as Id
, nazwa as Name
, lada = 'T' as IsShopCounter
, komis = 'T' as IsCommission
, komis_temp = 'T' as IsTemporaryCommission
, zwroty = 'T' as IsReturns
, nr_magazynu as DepotId
				from 
					s_lokalizacja 
				where 
					lokalizacja_id = :locationId";
            
            return _dbConnection.QuerySingleOrDefault<DepotLocationDto>(sql, new {locationId});
        }
    }
}
