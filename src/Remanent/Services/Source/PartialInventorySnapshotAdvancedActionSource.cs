/*
 * Maintains the remanent_cz_snapshot rows and the status column of remanent_cz_lokalizacje for
 * partial inventory. It deletes a location's snapshot, sets a location's status, and takes or
 * clears a per-user edit lock stored in edycja_id. LockSnapShotForEditing first looks for an
 * unlocked row of a warehouse, article and location through VerficationIfItemIsEditing. It then
 * claims the matching rows through UpdateEditingItem, with each step on its own connection, and
 * ReleaseTheLock clears the lock again.
 */
using System;
using System.Data;
using Dapper;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.Ogolne.Models.Inventory;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    internal class PartialInventorySnapshotAdvancedActionSource
    {
        /// <summary>
        /// Deletes every snapshot row of the location, whatever warehouse or article it holds; zero
        /// matching rows is not an error. With the caller's connection the delete joins its
        /// transaction; otherwise it runs on a connection of its own.
        /// </summary>
        public void RemovePartialSnapshot(int localisationId, IDbConnection conn = null)
        {
            string sqlTextSnapshotRemove = @"DELETE FROM remanent_cz_snapshot WHERE lokalizacja_id = :localisationId";

            try
            {
                if (conn != null)
                {
                    conn.Execute(sqlTextSnapshotRemove, new { localisationId = localisationId });
                    return;
                }
                using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
                {
                    connection.Execute(sqlTextSnapshotRemove, new { localisationId = localisationId });
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(this.RemovePartialSnapshot), $"Usuwanie czesciowego snapshota z lokalizacji o id {localisationId}", ex);
                // The original exception is only logged; the caller receives this fixed message
                // without it as the inner exception.
                throw new Exception("Nie udało się usunąć snapshota");
            }
        }

        public int ReleaseTheLock(int art_id, decimal locationID)
        {
            // Clears the lock on every row of the article in the location, across all warehouses
            // and whoever set it. Returns the number of rows changed, which is 0 when none
            // matched.
            string updSql = "update remanent_cz_snapshot rscz SET edycja_id = NULL WHERE rscz.art_id=:art_id and lokalizacja_id = :locationID";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.Execute(updSql, new { art_id = art_id, locationID = locationID });
            }
        }

        internal void EditLocalisationStatus(InventoryLocalisation s, IDbConnection conn)
        {
            string sql = @"UPDATE remanent_cz_lokalizacje 
                                SET status = :Status
                                WHERE lokalizacja_id = :LocalizationId; ";

            // The status is stored as the character its enum value converts to, and the statement
            // runs on the caller's connection, which is not disposed of here.
            conn.Execute(sql, new { Status = (char)s.Status, LocalizationId = s.LocalizationId });
        }

        public InventoryPartial LockSnapShotForEditing(int wareHouseID, int articleID, decimal locationID, int userID)
        {
            int result = 0;
            // The check and the update are separate statements on separate connections, so two
            // users can both pass the check before either sets edycja_id; the update then takes
            // only rows still unlocked, so the later user changes no row and gets null.
            InventoryPartial inventoryPartialItem = this.VerficationIfItemIsEditing(wareHouseID, articleID, locationID);

            if (inventoryPartialItem != null)
            {
                // result counts the rows this user locked; for example, two matching unlocked rows
                // give 2.
                result += this.UpdateEditingItem(wareHouseID, articleID, userID, locationID);
            }

            // The item returned was read before the update, so its IsInEditionMode still holds the
            // unlocked value, not the user's id.
            return result != 0 ? inventoryPartialItem : null;
        }

        /// <summary>
        /// Locks every unlocked snapshot row matching warehouse, article and location, not only the one row
        /// returned by the check.
        /// </summary>
        private int UpdateEditingItem(int wareHouseID, int articleID, int userID, decimal locationID)
        {
            // The isnull condition leaves rows locked by another user untouched and uncounted, so
            // locking never takes over a lock already held.
            string inventoryPartailScanSql = @"UPDATE remanent_cz_snapshot AS rczs SET edycja_id=:userID 
                    WHERE rczs.nr_magazynu=:wareHouseID and rczs.art_id=:articleID and rczs.lokalizacja_id = :locationID and rczs.edycja_id isnull";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.Execute(inventoryPartailScanSql, new { userID = userID, wareHouseID = wareHouseID, articleID = articleID, locationID = locationID });
            }
        }

        private InventoryPartial VerficationIfItemIsEditing(int wareHouseID, int articleID, decimal locationID)
        {
            // The join with uzytkownik hides snapshot rows whose uzyt_id has no user row. limit 1
            // without ORDER BY returns any one matching row, and QueryFirstOrDefault gives null
            // when there is none.
            string inventoryPartailScanSql = @"select rczs.rs_id as Id
                                    ,rczs.art_id as ArticleId
                                    ,rczs.nr_magazynu as WarhouseId
                                    ,rczs.stan_lokalizacja as LocalisationQuantity
                                    ,rczs.data_wpisu as CreatedDate
                                    ,rczs.uzyt_id as UserId
                                    ,rczs.filia_id as BranchId
                                    ,rczs.art_id_reg as RegArticleId
                                    ,rczs.edycja_id as IsInEditionMode
                                    ,rczs.prefiks_rem as PrefRem
                                    ,rczs.indeks_rem as IndexRem
                                    ,rczs.nazwa_rem as NameRem
                                    ,rczs.prefiks_indeks_rem as PrefIndexRem
                                    ,rczs.login_rem as LoginRem
                                    ,rczs.lokalizacja_id  as LocalisationId
                            from uzytkownik u, remanent_cz_snapshot rczs
					        where u.uzyt_id=rczs.uzyt_id 
                                    and rczs.nr_magazynu=:wareHouseID 
                                    and rczs.art_id=:articleID
                                    and rczs.edycja_id isnull
                                    and rczs.lokalizacja_id = :locationID
                                    limit 1";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.QueryFirstOrDefault<InventoryPartial>(inventoryPartailScanSql, new { wareHouseID = wareHouseID, articleID = articleID, locationID = locationID });
            }
        }
    }
}
