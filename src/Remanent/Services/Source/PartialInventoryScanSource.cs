/*
 * Reads and writes the remanent_cz_skan rows through Dapper on PostgreSQL. Each row holds a
 * quantity of one article scanned by one user in one location. Most methods get their own
 * connection from SVDBManager, run one statement and dispose of it, while
 * RemoveBasedOnLocalisation runs on the caller's connection and transaction instead. Queries map
 * the snake_case columns to InventoryPartialScan through aliases, and GetArticlesAmount totals the
 * scanned quantity for one article, location and user.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Models.ArticlesAmount;
using SelroTro.Ogolne.Models.Inventory;
using System.Data;
using SelroTro.Ogolne.Models;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    internal class PartialInventoryScanSource
    {
        /// <summary>
        /// Each method's using header sets this field and disposes of the connection when that
        /// block ends, so outside a call it refers to a connection that is already disposed.
        /// </summary>
        private IDbConnection _conn;

        #region prywatne pola

        private PgSqlConnection SetConnectionString()
        {
            return new SVDBManager().GetConnectionPostG();
        }

        #endregion

        public void Add(InventoryPartialScan s)
        {
            // data_wprowadzenia comes from the database's now(), so any CreatedDate on the passed
            // scan is ignored, and rskan_id is not supplied.
            string sql = @"INSERT INTO remanent_cz_skan
                            (art_id, lokalizacja_id, uzyt_id, ilosc, data_wprowadzenia)
                            VALUES ( :ArticleId, :LocalisationId, :UserId, :Quantity ,now()) ;";
            using (_conn = this.SetConnectionString())
            {
                _conn.Execute(sql, new { ArticleId = s.ArticleId, LocalisationId = s.LocalisationId
                                        ,UserId = s.UserId, Quantity = s.Quantity});
            }
        }

        public void Edit(InventoryPartialScan s)
        {
            // Targets the row whose rskan_id equals IpsId and leaves data_wprowadzenia unchanged;
            // if no row matches, nothing changes and no error is raised, because the affected-row
            // count is discarded.
            string sql = @"UPDATE remanent_cz_skan
                            SET art_id = :ArticleId
                            ,lokalizacja_id = :LocalisationId
                            ,uzyt_id = :UserId  
                            ,ilosc = :Quantity                            
                            WHERE rskan_id = :IpsId ;";

            using (_conn = this.SetConnectionString())
            {
                _conn.Execute(sql, new { ArticleId = s.ArticleId, LocalisationId = s.LocalisationId
                                            ,UserId = s.UserId, Quantity = s.Quantity, IpsId = s.IpsId});
            }
        }

        public InventoryPartialScan[] GetAllPositions()
        {
            // art_id is not selected, so ArticleId is not filled in these items.
            string sql = @"SELECT rskan_id as IpsId, lokalizacja_id as LocalisationId, uzyt_id as UserId,
                            ilosc as Quantity, data_wprowadzenia as CreatedDate 
                            FROM remanent_cz_skan";
            using (_conn = this.SetConnectionString())
            {
                return _conn.Query<InventoryPartialScan>(sql).ToArray();
            }
        }

        public List<InventoryPartialScan> GetPositions(List<InventoryPartial> invetoryPartial)
        {

            // The comma joins work as inner joins, so a scan is returned only when its article,
            // location and user rows all exist.
            string sql = @"SELECT rskan_id as IpsId, 
                            l.lokalizacja_id as LocalisationId,
                            l.nazwa as Name, a.prefiks as Prefiks,
                            a.indeks as Index, a.nazwa as NameA,
                            u.nazwisko_imie as UserName, 
                            u.uzyt_id as UserId, scan.art_id as ArticleId,
                            scan.ilosc as Quantity
                        FROM remanent_cz_skan as scan, artykul a, s_lokalizacja l, uzytkownik u
                        where scan.art_id = a.art_id
                        and u.uzyt_id = scan.uzyt_id
                        and scan.lokalizacja_id = l.lokalizacja_id
                        and scan.lokalizacja_id IN :localisationID";

            using (_conn = this.SetConnectionString())
            {
                // Dapper expands the sequence into one IN value per passed entry, so entries for
                // locations 3 and 7 match scans of both; a null list throws in Select before any
                // query runs.
                return _conn.Query<InventoryPartialScan>(sql, new { localisationID = invetoryPartial.Select(p => p.LocalisationId) }).ToList();
            }
        }

        public InventoryPartialScan GetSinglePosition(int id)
        {
            string sql = @"SELECT rskan_id as IpsId, lokalizacja_id as LocalisationId, uzyt_id as UserId,
                            ilosc as Quantity, data_wprowadzenia as CreatedDate 
                            FROM remanent_cz_skan WHERE rskan_id = :id";

            using (_conn = this.SetConnectionString())
            {
                // QuerySingle throws when zero or several rows match, so an unknown id raises an
                // exception instead of returning null.
                return _conn.QuerySingle<InventoryPartialScan>(sql, new { id = id });
            }
        }

        public void Remove(int[] id)
        {
            // An empty array returns before any connection is opened; a null array throws here.
            if (id.Length == 0)
            {
                return;
            }

            string sql = @"DELETE FROM remanent_cz_skan WHERE rskan_id IN :id";

            using (_conn = this.SetConnectionString())
            {
                _conn.Execute(sql, new { id = id });
            }
        }

        public void RemoveBasedOnLocalisation(int localisationId, IDbConnection conn, IDbTransaction transaction)
        {
            string sql = @"DELETE FROM remanent_cz_skan WHERE lokalizacja_id = :localisationId";

            // The caller's connection is not disposed of here, and the delete joins whatever
            // transaction is passed, or none when it is null.
            conn.Execute(sql, new { localisationId = localisationId }, transaction: transaction);
        }

        public List<InventoryPartialScan> GetAllScanItems(decimal art_id, decimal locationID)
        {
            string scanItemSql = @"SELECT scan.rskan_id as IpsId, 
                            scan.lokalizacja_id as LocalisationId, 
                            scan.uzyt_id as UserId,
                            u.nazwisko_imie as UserName,
                            scan.data_wprowadzenia as CreatedDate,
                            scan.ilosc as Quantity
                            FROM remanent_cz_skan scan, uzytkownik u
                            WHERE scan.uzyt_id = u.uzyt_id and art_id = :art_id
                                  and lokalizacja_id = :locationID";

            using (_conn = this.SetConnectionString())
            {
                return _conn.Query<InventoryPartialScan>(scanItemSql, new { art_id = art_id, locationID = locationID }).ToList();
            }
        }

        public decimal GetArticlesAmount(ref ArticlesAmount data)
        {
            // The connection is obtained outside the try block, so a failure to get it reaches the
            // caller without being logged.
            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                try
                {
                    decimal result = 0;
                    string sql = @"select sum(ilosc) from remanent_cz_skan where 
                                        art_id = :ArticleId and
                                        lokalizacja_id = :LocalizationId and
                                        uzyt_id = :UserId ;";

                    // sum() over no rows yields NULL, which ExecuteScalar<decimal> returns as 0.
                    result = conn.ExecuteScalar<decimal>(sql, new
                    { ArticleId = data.ArticleId, LocalizationId = data.LocalizationId, UserId = data.UserId });

                    // Negative totals are clamped: scans of 5 and -8 sum to -3, and 0 is returned.
                    // data is taken by ref but is not changed here.
                    return result > 0 ? result : 0;
                }
                catch (System.Exception ex)
                {
                    new SVLog().ZapiszBlad(System.Reflection.MethodBase.GetCurrentMethod().Name,
                        "Błąd pobierania aktualnej liczby zeskanowanego artykułu.", ex);

                    // Only the method name and the original message survive, as in
                    // "GetArticlesAmount: ..."; the original exception is not attached as the
                    // inner exception.
                    throw new System.Exception(System.Reflection.MethodBase.GetCurrentMethod().Name +
                        ": " + ex.Message);
                }
            }
        }
    }
}
