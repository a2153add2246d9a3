/*
 * Reads and writes the partial-inventory snapshot table remanent_cz_snapshot and the scan table
 * remanent_cz_skan in PostgreSQL through Dapper. Private methods build the SQL text, and the
 * public methods pair that text with an anonymous parameter object whose property names match the
 * colon-prefixed placeholders. Most methods open a connection from SVDBManager for each call and
 * dispose it at the end of the using block, while the internal Add overload runs on a connection
 * the caller supplies. Column aliases in the SELECTs map rows onto InventoryPartial or
 * SummaryPartialInvetory properties by name.
 */
using Dapper;
using SelroTro.Ogolne.Models.Inventory;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    internal class PartialInventorySnapshotSource
    {   
        /// <summary>
        /// Both Add overloads use this text. data_wpisu is filled by the database's now() rather
        /// than by a parameter, and edycja_id is always written as NULL, so a new row starts with
        /// no edit marker.
        /// </summary>
        private string InsertQuery()
        {
            return @$"INSERT INTO remanent_cz_snapshot
                    (art_id, nr_magazynu, lokalizacja_id, stan_lokalizacja, data_wpisu, uzyt_id, filia_id, art_id_reg, edycja_id, prefiks_rem, indeks_rem, nazwa_rem, prefiks_indeks_rem, login_rem)
                    VALUES(:ArticleId, :WarhouseId, :LocalisationId, :LocalisationQuantity, now(), :UserId, :BranchId, :RegArticleId, NULL, :PrefRem, 
                    :IndexRem, :NameRem, :PrefIndexRem, :LoginRem);";
        }


        /// <summary>
        /// This is the base SELECT over every snapshot row. GetPositions and GetSinglePosition
        /// append their own WHERE clause, so the text must end without a semicolon or WHERE. The
        /// aliases must keep matching InventoryPartial property names so that Dapper can fill them.
        /// </summary>
        private string SelectAllPositionsQuery()
        {
            return @$"SELECT rs_id as Id
                                    ,art_id as ArticleId
                                    ,nr_magazynu as WarhouseId
                                    ,stan_lokalizacja as LocalisationQuantity
                                    ,data_wpisu as CreatedDate
                                    ,uzyt_id as UserId
                                    ,data_zmiany as ModifiedDate
                                    ,filia_id as BranchId
                                    ,roznica as Difference
                                    ,art_id_reg as RegArticleId
                                    ,edycja_id as IsInEditionMode
                                    ,prefiks_rem as PrefRem
                                    ,indeks_rem as IndexRem
                                    ,nazwa_rem as NameRem
                                    ,prefiks_indeks_rem as PrefIndexRem
                                    ,login_rem as LoginRem
                              FROM remanent_cz_snapshot";
        }

        /// <summary>
        /// Opens its own connection for one insert. The placeholders are matched to the anonymous
        /// object's property names, so a rename on either side must be made on both.
        /// </summary>
        public void Add(InventoryPartial s)
        {
            var query = InsertQuery();

            using (var dbConnection = new SVDBManager().GetConnectionPostG())
            {
                dbConnection.Execute(query, new {
                    s.ArticleId,
                    s.WarhouseId,
                    s.LocalisationId,
                    s.LocalisationQuantity,
                    s.UserId,
                    s.BranchId,
                    s.Difference,
                    s.IsInEditionMode,
                    s.PrefRem,
                    s.IndexRem,
                    s.NameRem,
                    s.PrefIndexRem,
                    s.LoginRem,
                    s.RegArticleId
                });
            }
        }

        /// <summary>
        /// Runs the same insert on a connection that the caller opened and still owns. Nothing here
        /// opens or disposes it, so several rows can go through one connection.
        /// </summary>
        internal void Add(InventoryPartial s, IDbConnection conn)
        {
            var query = InsertQuery();
            conn.Execute(query, new
            {
                s.ArticleId,
                s.WarhouseId,
                s.LocalisationId,
                s.LocalisationQuantity,
                s.CreatedDate,
                s.UserId,
                s.BranchId,
                s.RegArticleId,
                s.IsInEditionMode,
                s.PrefRem,
                s.IndexRem,
                s.NameRem,
                s.PrefIndexRem,
                s.LoginRem
            });
        }

        /// <summary>
        /// Loads the whole snapshot table with no filter. ToArray runs inside the using block, so
        /// the rows are read while the connection is still open.
        /// </summary>
        public InventoryPartial[] GetAllPositions()
        {
            var query = SelectAllPositionsQuery();

            using (var dbConnection = new SVDBManager().GetConnectionPostG())
            {
                return dbConnection.Query<InventoryPartial>(query).ToArray();
            }
        }
        public List<InventoryPartial> GetPositions(List<InventoryPartial> ids)
        {
            // The WHERE is appended with a leading space to the base SELECT. Only the Id of each
            // passed object is read, and its other properties are ignored.
            var query = SelectAllPositionsQuery() + " WHERE rs_id IN :ids";

            using (var dbConnection = new SVDBManager().GetConnectionPostG())
            {
                // Only snapshot rows whose id is in the ids list come back.
                return dbConnection.Query<InventoryPartial>(query, new { ids = ids.Select(x => x.Id) }).ToList();
            }
        }

        /// <summary>
        /// Returns null when no row has that rs_id, and SingleOrDefault throws if more than one row
        /// matches.
        /// </summary>
        public InventoryPartial GetSinglePosition(int id)
        {
            var query = SelectAllPositionsQuery() + " WHERE rs_id = :id";

            using (var dbConnection = new SVDBManager().GetConnectionPostG())
            {
                return dbConnection.Query<InventoryPartial>(query, new {id}).SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns snapshot rows joined to their location name and user name. A row qualifies when
        /// its article and its user each appear in some snapshot row of the given branch and
        /// warehouse whose prefiks_indeks_rem is greater than prefiks_index_rem. The two subqueries
        /// test article and user separately, and the outer rows are not themselves limited to that
        /// branch or warehouse. EditUser and IsInEditionMode are both filled from edycja_id.
        /// </summary>
        public List<InventoryPartial> GetAllPositionFromSnapShot(int warehouseID, int filiaID, string prefiks_index_rem)
        {
            var query = $@"SELECT DISTINCT rczs.rs_id as Id
                                    ,rczs.art_id as ArticleId
                                    ,rczs.nr_magazynu as WarhouseId
                                    ,rczs.stan_lokalizacja as LocalisationQuantity
                                    ,rczs.data_wpisu as CreatedDate
                                    ,rczs.uzyt_id as UserId
                                    --,rczs.data_zmiany as ModifiedDate
                                    ,rczs.filia_id as BranchId
                                    ,rczs.art_id_reg as RegArticleId
                                    ,rczs.edycja_id as IsInEditionMode
                                    ,rczs.prefiks_rem as PrefRem
                                    ,rczs.indeks_rem as IndexRem
                                    ,rczs.nazwa_rem as NameRem
                                    ,rczs.prefiks_indeks_rem as PrefIndexRem
                                    ,rczs.login_rem as LoginRem
                                    ,rczs.edycja_id as EditUser
                                    ,rczs.lokalizacja_id as LocalisationId
                                    ,sl.Nazwa as LocalisationName
                                    ,u.nazwisko_imie as UserName                                    
                                    from remanent_cz_snapshot rczs
	                                left join mag_lokalizacja ml on ml.art_id = rczs.art_id
	                                left join s_lokalizacja sl on rczs.lokalizacja_id = sl.lokalizacja_id
	                                left join uzytkownik u on rczs.uzyt_id = u.uzyt_id
	                                where ml.art_id in 
                                        (select art_id 
                                         from remanent_cz_snapshot
                                         where prefiks_indeks_rem > :prefiks_index_rem and filia_id = :filiaID and nr_magazynu = :warehouseID)
                                        and u.uzyt_id in (select uzyt_id 
                                         from remanent_cz_snapshot
                                         where prefiks_indeks_rem > :prefiks_index_rem and filia_id = :filiaID and nr_magazynu = :warehouseID)";
            using (var dbConnection = new SVDBManager().GetConnectionPostG())
            {
                // DISTINCT collapses the repeats of a snapshot row that the join to mag_lokalizacja
                // produces for each location row of its article.
                return dbConnection.Query<InventoryPartial>(query, new { prefiks_index_rem, filiaID, warehouseID }).ToList();
            }
        }

        /// <summary>
        /// Builds a lookup of one snapshot row for a warehouse and an article, requiring edycja_id
        /// = 0 and a matching uzytkownik row through the implicit inner join. With no ORDER BY,
        /// LIMIT 1 returns whichever qualifying row the database reads first.
        /// </summary>
        private string SelectQueryToGetUserFromSnapShot()
        {
            return @$"select rczs.rs_id as Id
                                    ,rczs.art_id as ArticleId
                                    ,rczs.nr_magazynu as WarhouseId
                                    ,rczs.stan_lokalizacja as LocalisationQuantity
                                    ,rczs.data_wpisu as CreatedDate
                                    ,rczs.uzyt_id as UserId
                                    ,rczs.data_zmiany as ModifiedDate
                                    ,rczs.filia_id as BranchId
                                    ,rczs.art_id_reg as RegArticleId
                                    ,rczs.edycja_id as IsInEditionMode
                                    ,rczs.prefiks_rem as PrefRem
                                    ,rczs.indeks_rem as IndexRem
                                    ,rczs.nazwa_rem as NameRem
                                    ,rczs.prefiks_indeks_rem as PrefIndexRem
                                    ,rczs.login_rem as LoginRem
                            from uzytkownik u, remanent_cz_snapshot rczs
					        where u.uzyt_id=rczs.uzyt_id 
                                    and rczs.nr_magazynu=:wareHouseID 
                                    and rczs.art_id=:articleID
                                    and rczs.edycja_id = 0  
                                    limit 1";
        }

        /// <summary>
        /// Deletes every snapshot row whose rs_id is in the array in a single statement. Ids with
        /// no row are simply not matched.
        /// </summary>
        public void Remove(int[] id)
        {
            var query = "DELETE FROM remanent_cz_snapshot WHERE rs_id IN :id";

            using (var dbConnection = new SVDBManager().GetConnectionPostG())
            {
                dbConnection.Execute(query, new { id });
            }           
        }

        /// <summary>
        /// Pairs each snapshot article and location with its FIFO purchase price from magazyn. Rows
        /// are matched on both warehouse and article and limited to the given warehouse.
        /// </summary>
        private string SelectPriceBaseOnArtIDInSnapshot()
        {
            return @$"select distinct rs.art_id as ArticleID,
                            m.cena_zakupu_fifo as PriceFifo,
                            rs.lokalizacja_id as Location
			            from remanent_cz_snapshot rs, magazyn m 
			            where rs.nr_magazynu=m.nr_magazynu 
                        and rs.art_id=m.art_id 
                        and m.nr_magazynu =:warehouseID;";
        }
        /// <summary>
        /// Does the same pairing for scanned rows, but the scan table is joined to magazyn on
        /// article only, and the warehouse filter applies to the magazyn side.
        /// </summary>
        private string SelectPriceBaseOnArtIDInScan()
        {
            return @$"select distinct scan.art_id as ArticleID,
                            m.cena_zakupu_fifo as PriceFifo,
                            scan.lokalizacja_id as Location
			            from magazyn m, remanent_cz_skan scan 
			            where scan.art_id=m.art_id 
                        and m.nr_magazynu =:warehouseID;";
        }

        /// <summary>
        /// Both queries run on one connection, scan prices first and snapshot prices second. Concat
        /// joins the lists in that order, and Distinct drops repeats as SummaryPartialInvetory's
        /// equality defines them. An article and location present in both tables therefore appears
        /// once only if that type compares by value.
        /// </summary>
        public List<SummaryPartialInvetory> SummaryPriceForArticle(int warehouseID)
        {
            var queryOne = SelectPriceBaseOnArtIDInScan();
            List<SummaryPartialInvetory> resultFromOne;
            List<SummaryPartialInvetory> resultFromTwo;
            using (var dbConnection = new SVDBManager().GetConnectionPostG())
            {
                resultFromOne = dbConnection.Query<SummaryPartialInvetory>(queryOne, new { warehouseID }).ToList();
                
                var queryTwo = SelectPriceBaseOnArtIDInSnapshot();
                resultFromTwo = dbConnection.Query<SummaryPartialInvetory>(queryTwo, new { warehouseID }).ToList();      
            }
            return resultFromOne.Concat(resultFromTwo).Distinct().ToList();
        }

        private string RemoveScanQuery()
        {
            return $@"DELETE FROM remanent_cz_skan 
                        WHERE rskan_id = :idScan";
        }

        /// <summary>
        /// Deletes one scan row by its rskan_id. Returns true only when exactly one row was
        /// removed, and an id with no row gives false.
        /// </summary>
        public bool RemoveScanArticle(decimal idScan)
        {
            
            var query = RemoveScanQuery();
            using (var dbConnection = new SVDBManager().GetConnectionPostG())
            {
                return dbConnection.Execute(query, new { idScan }) == 1;
            }
        }
    }
}
