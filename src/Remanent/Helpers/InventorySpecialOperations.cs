using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.Ogolne.Models.Inventory;

namespace SelroTro.MotoDB.Remanent.Helpers
{
    public class InventorySpecialOperations
    {
        private readonly IDataOperationsExtension<InventoryPartial> _serviceSnapshot;

        public InventorySpecialOperations(IDataOperationsExtension<InventoryPartial> serviceSnapshot)
        {
            _serviceSnapshot = serviceSnapshot;
        }

        /// <summary>
        /// Tworzy snapshot z informacjami na temat artykołów do dalszego przetwarzania.
        /// </summary>
        /// <param name="userId">Id użytkownika.</param>
        /// <param name="localisationId">Id lokalizacji.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        public void CreateSnapshot(int userId, int localisationId, PgSqlConnection conn)
        {
            // The source rows are already grouped by article and location, so each snapshot row is
            // unique per article for this user.
            var sourceObject = CreateSourceObject(userId, localisationId); 

            foreach (var el in sourceObject)
            {
                // Rows are added one at a time on the caller's connection. A failure partway
                // leaves the rows added so far unless the caller's transaction rolls them back.
                _serviceSnapshot.Add(el, conn);
            }
        }

        /// <summary>
        /// Tworzy obiekt jak i GROUP BY dane na podstawie indeksu i lokalizacji.
        /// </summary>
        /// <param name="userId">Id uzytkownika.</param>
        /// <param name="localisationId">Id lokalizacji.</param>
        /// <returns>Zwraca obiekt w formie tablicy.InventoryPartial.</returns>
        private InventoryPartial[] CreateSourceObject(int userId, int localisationId)
        {
            // Only rows whose warehouse matches the location's warehouse are returned. The user id
            // is used only to fill LoginRem.
            var ipArray = GetBasicArticleInformations(localisationId, userId);
            ipArray = GroupData(ipArray);

            foreach (var el in ipArray)
            {
                el.UserId = userId;
                // Every new snapshot row starts outside edition mode and is owned by the given
                // user.
                el.IsInEditionMode = 0;
            }

            return ipArray;
        }

        /// <summary>
        /// Grupuje po indeksie artykułu - artykuły bez ilości są rozdzielone na poszczególne lokalizacje w bazie.
        /// Niezbędne w celu prawidłowego policzenia ilości na lokalizacjach.
        /// </summary>
        /// <param name="source">Tablica artykułów.</param>
        /// <returns>Zwraca pogrupowaną listę.InventoryPartial.</returns>
        private InventoryPartial[] GroupData(InventoryPartial[] source)
        {
            var list = new List<InventoryPartial>();

            foreach (var el in source)
            {
                // Rows for the same article and location are merged, so the snapshot holds one row
                // per article. For example, two rows with 2 and 3 give one row with 5. The first
                // row's other fields are kept.
                if (list.Any(a => a.ArticleId == el.ArticleId && a.LocalisationId == el.LocalisationId))
                {
                    var firstElement = list.First(f => f.ArticleId == el.ArticleId && f.LocalisationId == el.LocalisationId);
                    // This mutates the element from the source array. The input must not be reused
                    // with its original quantities.
                    firstElement.LocalisationQuantity += el.LocalisationQuantity;
                }
                else
                {
                    list.Add(el);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Usuwa wszystkie pozycje dla danego id lokalizacji w tablicy InventoryPartialScan.
        /// </summary>
        /// <param name="localisationId">Id lokalizacji.</param>
        public void ClearAllPartialScansPosition(int localisationId)
        {
            // This removes scans from every user at the location, not only from one user.
            var query = @"DELETE FROM remanent_cz_skan WHERE lokalizacja_id = :localisationId ";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    conn.Execute(query, new { localisationId });
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(ClearAllPartialScansPosition), "Usuwanie pozycji z tabeli InventoryPartialScan", ex);
                // The original exception is logged, then replaced with one that carries only the
                // message.
                throw new Exception("Nie udało się usunąć pozycji zeskanowanych");
            }
        }
        
        /// <summary>
        /// Tworzy inventoryPartial dla danego artykułu i lokalizacji.
        /// </summary>
        /// <param name="localisationId">ID lokalizacji.</param>
        /// <returns>Zwraca listę artykułów z podstawowymi informacjami.</returns>
        private InventoryPartial[] GetBasicArticleInformations(int localisationId, int userId)
        {
            // The location's warehouse is looked up by a subquery. Because of the WHERE on
            // mag.nr_magazynu, rows without a matching magazyn row are dropped even though the
            // join is a LEFT JOIN.
            var selectQuery = @"SELECT art.art_id as ArticleId
                            ,art.prefiks as PrefRem
                            ,art.indeks as IndexRem
                            ,art.nazwa as NameRem
                            ,CONCAT(art.prefiks,'_',art.indeks) as PrefIndexRem
                            ,mag.nr_magazynu as WarhouseId
                            ,sm.filia_id as BranchId
                            ,lok.stan_calkowity as LocalisationQuantity 
                            ,slok.nazwa as LocalisationName 
                            ,slok.lokalizacja_id as LocalisationId 
                            ,art.regeneracja_id as RegArticleId 
                            , (SELECT login FROM uzytkownik WHERE uzyt_id = :userId) as LoginRem 
                            FROM mag_lokalizacja lok
                            LEFT JOIN artykul art ON lok.art_id = art.art_id
                            LEFT JOIN magazyn mag ON art.art_id = mag.art_id
                            LEFT JOIN s_magazyn sm ON sm.nr_magazynu = mag.nr_magazynu
                            LEFT JOIN s_lokalizacja slok ON slok.lokalizacja_id = lok.lokalizacja_id
                            WHERE lok.lokalizacja_id = :localisation AND mag.nr_magazynu = (SELECT nr_magazynu FROM s_lokalizacja WHERE lokalizacja_id = :localisation2);";

            using (var pgConn = new SVDBManager().GetConnectionPostG())
            {
                var result = pgConn.Query<InventoryPartial>(
                    selectQuery,
                    new
                    {
                        localisation = localisationId,
                        localisation2 = localisationId,
                        userId = userId
                    });

                return result.ToArray();
            }
        }

        /// <summary>
        /// Usuwanie wszytskich pozycji na podstawie indeksu lokalizacji.
        /// </summary>
        /// <param name="localisationId">Id lokalizacji.</param>
        public void RemoveAllPositionFromTableBasedOnlocalisationId(int localisationId, IDbConnection conn = null)
        {
            // This removes the snapshot of every user at the location.
            var deleteQuery = @"DELETE FROM remanent_cz_snapshot WHERE lokalizacja_id = :localisationId";

            try
            {
                // The delete runs only when no connection is passed, and it then uses its own
                // connection.
                if (conn == null)
                {
                    using (conn = new SVDBManager().GetConnectionPostG())
                    {
                        conn.Execute(deleteQuery, new { localisationId });
                    }
                }
                else
                {
                    throw new Exception("Błędnie zaimplementowano kod - RemoveAllPositionFromTableBasedOnlocalisationId");
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(RemoveAllPositionFromTableBasedOnlocalisationId), $"Usuwanie czesciowego snapshota z lokalizacji o id {localisationId}", ex);
                throw new Exception("Nie udało się usunąć snapshota");
            }
        }

        /// <summary>
        /// Zwraca numer magazynu na podstawie lokalizacji.
        /// </summary>
        /// <param name="localisationId">Id lokalizacji.</param>
        /// <returns>Zwraca indeks magazynu.</returns>
        public int GetWarehouseNumberbasedOnLocalisation(int localisationId)
        {
            var selectQuery = "SELECT nr_magazynu FROM s_lokalizacja WHERE lokalizacja_id = :localisationId;";
            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                // QuerySingle throws when the location does not exist.
                return conn.QuerySingle<int>(selectQuery, new {localisationId});
            }
        }

        /// <summary>
        /// Funkcja czyści tabelę skanowania remanent_cz_skan.
        /// </summary>
        /// <param name="localizationId">Lokalizacja z której usuwana jest informacja.</param>
        public void RemoveScanByLocalisation(
            int localizationId,
            int? userId = null)
        {
            var query = new StringBuilder();
            query.AppendLine("DELETE FROM remanent_cz_skan ");
            query.AppendLine(" WHERE ");
            // When userId is null or not positive, no user filter is added and the scans of all
            // users at the location are deleted.
            if (userId != null && userId > 0)
            {
                query.AppendLine("uzyt_id = :userId AND ");
            }
            query.AppendLine(" lokalizacja_id = :localizationId ;");

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    // The parameter object must match the SQL that was built. userId is bound only
                    // when its placeholder is present.
                    if (userId != null && userId > 0)
                    {
                        conn.Execute(
                            query.ToString(),
                            new
                            {
                                userId = userId,
                                localizationId = localizationId
                            });
                    }
                    else
                    {
                        conn.Execute(
                            query.ToString(),
                            new
                            {
                                localizationId = localizationId
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                var svLog = new SVLog();
                svLog.ZapiszBlad(
                    nameof(this.RemoveScanByLocalisation),
                    $"Błąd podczas usuwania z tabeli remanent_cz_skan , localizationId :{localizationId}",
                    ex);
                // The exception is logged and rethrown to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Funkcja do walidacji czy nie istnieje juz snapshot dla danego ID lokalizacji.
        /// </summary>
        /// <returns>True jeżeli dany snapshot już został stworzony dla wprowadzonego przez użytkownika indeksu lokalizacji.</returns>
        public bool GetSnapshotStatus(ref int userId, ref int localizationId, IDbConnection conn)
        {
            const string sql =
                "SELECT EXISTS (SELECT 1 FROM remanent_cz_snapshot WHERE uzyt_id = :UserId AND lokalizacja_id = :LocalizationId);";
            // The ref parameters are read but never assigned.
            var remanentInProgress = conn.QueryFirst<bool>(sql, new { UserId = userId, LocalizationId = localizationId });
            return remanentInProgress;
        }

        /// <summary>
        /// Funkcja walidująca czy tabela magazynu posiada kolumnę blokadaremanent, opowiedzialną za wstawianie informacji na artykules
        /// was zablokowany remanent cześciowy.
        /// </summary>
        /// <returns>Zwraca informacje czy tabela magazynu posiada wymagane informacje.</returns>
        internal bool IsPartialInventoryAvailable()
        {
            // Partial stocktaking is treated as supported only when the blokadaremanent column
            // exists on magazyn.
            const string sql =
                "SELECT EXISTS (SELECT 1 FROM information_schema.columns WHERE table_name = 'magazyn' AND column_name = 'blokadaremanent'); ";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    return conn.QuerySingle<bool>(sql);
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(
                    nameof(this.IsPartialInventoryAvailable),
                    $"Sprawdzenie czy tabel magazyn posiada kolumne 'blokadaremanent'",
                    ex);
                // Any error, including a failed connection, is reported as "not supported".
                return false;
            }
        }

        /// <summary>
        /// Funkcja sprawdza czy dany artykul jest zablokowany przez remanent częsciowy.
        /// </summary>
        /// <param name="articleId">Indeks artykułu.</param>
        /// <returns>Zwraca informację czy istnieje remanent częściowy.</returns>
        public bool IsArticleBlockedByPartialInventory(int articleId, int warehouseId)
        {
            const string sql =
                "SELECT blokadaremanent FROM magazyn WHERE art_id = :articleId AND nr_magazynu = :warehouseId ;";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    // QuerySingle throws when no row or more than one row matches. That is caught
                    // below and reported as not blocked.
                    var isBlockedByRem =  conn.QuerySingle<string>(
                    sql,
                    new
                    {
                        articleId,
                        warehouseId
                    });

                    // Only the value "T" means blocked. A null, empty or any other value means not
                    // blocked.
                    return (!string.IsNullOrEmpty(isBlockedByRem)) ? isBlockedByRem == "T" : false;
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(
                    nameof(this.IsArticleBlockedByPartialInventory),
                    $"Sprawdzenie czy dany artykul jest zablokowany przez remanent czesciowy",
                    ex);
                // A failed check is logged and reported as not blocked.
                return false;
            }
        }

        /// <summary>
        /// Informacja czy system remanentow jest w stanie aktywności - na podstawie tabeli remanent_cz_snapshot.
        /// </summary>
        /// <returns>Zwraca informację czy testowany element w tablicy posiada jakąkolwiek pozycję.</returns>
        public bool IsDuringPartialInventory()
        {
            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                // This is true when any snapshot row exists at all, regardless of user or
                // location.
                const string sql = "select exists (select rs_id from remanent_cz_snapshot limit 1);";
                return conn.QueryFirst<bool>(sql);
            }
        }
    }
}
