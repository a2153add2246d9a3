/*
 * Reads and saves permissions for user groups and for individual users in PostgreSQL. Group
 * permissions live in U_UPRAWNIENIE_PROFIL and per-user exceptions in U_UPRAWNIENIE_UZYTKOWNIK;
 * both are joined to the u_s_uprawnienie dictionary for codes. GetAllUserPermissions builds an
 * editable list that merges a group's permissions, expanded to every branch, with the user's own
 * rows, and SaveUserPermissionInDb writes that list back by replacing the user's rows. Group edits
 * go through SaveGroupPermissionInDb, which also deletes the member users' rows for each
 * permission it touches. Each public method opens and disposes its own connections.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB
{
    public class PermissionListConnectionHandler
    {
        /// <summary>
        /// Takes a new connection from SVDBManager; callers dispose it through their using blocks.
        /// </summary>
        private PgSqlConnection GetConnection()
        {
            SVDBManager tmpDb = new SVDBManager();
            return tmpDb.GetConnectionPostG();
        }
        public List<GroupPermissions> GetGroupPermissions()
        {
            // The column aliases let Dapper map each row onto GroupPermissions by name. The left
            // join keeps profile rows whose permission number has no dictionary entry, and those
            // rows get a null Code.
            var query = $@"SELECT u.nr_profilu_uzyt AS GroupID ,u.nr_uprawnienia AS Number, up.kod AS Code 
                             FROM U_UPRAWNIENIE_PROFIL u LEFT JOIN u_s_uprawnienie up ON up.nr_uprawnienia = u.nr_uprawnienia";
            try
            {
                using (IDbConnection tmpConn = new SVDBManager().GetConnectionPostG())
                {
                    return tmpConn.Query<GroupPermissions>(query).ToList();
                }

            }
            catch (Exception ex)
            {
                var log = new SVLog();
                log.ZapiszBlad("GetGroupPermissions", "Pobieranie wszystkich uprawnień dla grup", ex);
                // Every failure is logged and yields an empty list, so callers cannot tell an
                // error apart from a table with no rows.
                return new List<GroupPermissions>();
            }
        }
        public List<Permission> GetAllPermissionFromDb()
        {
            var permissionNumber = 0;
            var uprList = new List<Permission>();
            try
            {
                using (PgSqlConnection tmpConn = GetConnection())
                {
                    // Rows come sorted by identyfikator, and the list keeps that order.
                    using (var tmpComm = new PgSqlCommand(@"SELECT u.nr_uprawnienia, u.opis, u.identyfikator, u.kod FROM u_s_uprawnienie u ORDER BY u.identyfikator ASC", tmpConn))
                    {
                        using (PgSqlDataReader dr = tmpComm.ExecuteReader())
                        {
                            while (dr != null && dr.Read())
                            {
                                // A value that does not parse as an int gives 0, because TryParse
                                // sets its out value to 0 on failure.
                                int.TryParse(Convert.ToString(dr["nr_uprawnienia"]), out permissionNumber);
                                uprList.Add(new Permission
                                {
                                    Number = permissionNumber,
                                    Description = Convert.ToString(dr["opis"]),
                                    Identifier = Convert.ToString(dr["identyfikator"]),
                                    Code = Convert.ToString(dr["kod"])
                                });
                            }
                        }
                    }
                }
                return uprList;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("GetAllPermissionFromDb", "", ex);
                // On error the rows read so far are returned, so the result may be partial rather
                // than empty.
                return uprList;
            }
        }
        /// <summary>
        /// Builds the editable permission list for one user from the group rows and then the user
        /// rows. Errors are not caught here, so they reach the caller. Both commands share one
        /// connection, and the first reader is disposed before the second command runs.
        /// </summary>
        private List<PermissionObject> GetDataFromDb(int userId, int groupId)
        {
            var pObjectList = new List<PermissionObject>();
            var permNumber = 0;
            var branch = 0;
            using (PgSqlConnection tmpConn = GetConnection())
            {
                // The cross join with s_filia repeats each group permission once per branch. For
                // example, 3 group permissions and 2 branches give 6 checked 'G' entries.
                using (var tmpComm = new PgSqlCommand($@"select u.nr_profilu_uzyt ,u.nr_uprawnienia, up.kod, f.filia_id from  U_UPRAWNIENIE_PROFIL u 
                                            left join u_s_uprawnienie up on up.nr_uprawnienia = u.nr_uprawnienia
                                            cross join s_filia f
                                            where u.nr_profilu_uzyt = :groupId", tmpConn))
                {
                    tmpComm.Parameters.AddWithValue("groupId", groupId);
                    using (PgSqlDataReader dr = tmpComm.ExecuteReader())
                    {
                        while (dr != null && dr.Read())
                        {
                            int.TryParse(Convert.ToString(dr["nr_uprawnienia"]), out permNumber);
                            int.TryParse(Convert.ToString(dr["filia_id"]), out branch);
                            pObjectList.Add(new PermissionObject
                            {
                                GroupId = groupId,
                                PermNumber = permNumber,
                                PermissionType = 'G',
                                Code = Convert.ToString(dr["kod"]),
                                Branch = branch,
                                UserId = userId,
                                Visible = true,
                                AddedType = 1, //pobranej z profilu grupy
                                Checked = true //zaznaczony
                            });
                        }
                    }
                }

                permNumber = 0;
                branch = 0;
                
                using (var tmpComm2 = new PgSqlCommand(@"SELECT u.uzyt_id, u.nr_uprawnienia, u.filia_id, up.kod FROM U_UPRAWNIENIE_UZYTKOWNIK u 
                                            left join u_s_uprawnienie up on up.nr_uprawnienia = u.nr_uprawnienia
                                            where u.uzyt_id = :userId", tmpConn))
                {
                    tmpComm2.Parameters.AddWithValue("userId", userId);
                    using (PgSqlDataReader dr = tmpComm2.ExecuteReader())
                    {
                        while (dr != null && dr.Read())
                        {
                            int.TryParse(Convert.ToString(dr["nr_uprawnienia"]), out permNumber);
                            int.TryParse(Convert.ToString(dr["filia_id"]), out branch);
                            // A user row matching a group entry by permission number and branch
                            // does not add a second entry. Instead it marks that entry AddedType 3
                            // and unchecked, so an overlapping user row reads as the group
                            // permission being switched off for that branch.
                            var exist = pObjectList.Find(f => f.PermNumber == permNumber && f.Branch == branch);
                            if (exist != null)
                            {
                                exist.AddedType = 3; //Pobrany i z tabeli okresleajcych uprawnienia usera
                                exist.Checked = false; //Nie zaznaczony
                            }
                            else
                            {
                                // A user row with no group counterpart becomes its own checked 'U'
                                // entry, an extra grant beyond the group.
                                pObjectList.Add(new PermissionObject
                                {
                                    UserId = userId,
                                    PermNumber = permNumber,
                                    Branch = branch,
                                    PermissionType = 'U',
                                    Code = Convert.ToString(dr["kod"]),
                                    Visible = true,
                                    AddedType = 2, //pobrany z tabeli U_UPRAWNIENIE_UZYTKOWNIK
                                    Checked = true //zaznaczony
                                });
                            }
                        }
                    }
                }
            }
            return pObjectList;
        }
        /// <summary>
        /// Applies all group edits in one transaction. Each Add inserts a profile row and each
        /// Remove deletes one, and both also clear the matching rows of the group's users. Actions
        /// other than Add and Remove pass through the switch with no effect.
        /// </summary>
        public void SaveGroupPermissionInDb(List<ModifiedGroupPermissions> modifiedGroupPermissions)
        {
            // Declared outside the try so the catch can roll back. If the connection fails before
            // the transaction starts, it stays null and the ?. call skips the rollback.
            PgSqlTransaction transaction = null;
            try
            {
                using (IDbConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    transaction = (PgSqlTransaction)conn.BeginTransaction();
                    foreach (var element in modifiedGroupPermissions)
                    {
                        switch (element.Action)
                        {
                            case ModifiedGroupPermissions.ActionType.Add:
                                AddNewPositionToTableGroupPermission(transaction, conn, element);
                                break;
                            case ModifiedGroupPermissions.ActionType.Remove:
                                RemovePositionFromTableGroupPermission(transaction, conn, element);
                                break;
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                transaction?.Rollback();
                SVLog log = new SVLog();
                log.ZapiszBlad("SaveGroupPermissionInDb", "Metoda zapisująca zmiany w tabeli u_uprawnienie_profil ", ex);
                // The original exception is only logged; callers get a new Exception with a fixed
                // message and no inner exception.
                throw new Exception("Nie udało się zapisać zmian w bazie danych");
            }
        }
        private static void AddNewPositionToTableGroupPermission(PgSqlTransaction transaction, IDbConnection conn, ModifiedGroupPermissions element)
        {
            // With no column list, the values go in the table's column order, which must be
            // profile number then permission number.
            string query = "INSERT INTO u_uprawnienie_profil VALUES(:profileID, :permissionID)";
            conn.Execute(query, new { profileID = element.GroupID, permissionID = element.Number }, transaction);
            // Clearing the members' user rows afterwards removes any per-user exception for this
            // permission, so those users follow the group's new setting.
            RemoveUserPermission(transaction, conn, element);
        }
        private static void RemovePositionFromTableGroupPermission(PgSqlTransaction transaction, IDbConnection conn, ModifiedGroupPermissions element)
        {
            string query = "DELETE FROM u_uprawnienie_profil WHERE nr_profilu_uzyt = :profileID AND nr_uprawnienia = :permissionID";
            conn.Execute(query, new { profileID = element.GroupID, permissionID = element.Number }, transaction);
            RemoveUserPermission(transaction, conn, element);
        }
        /// <summary>
        /// Deletes the user rows (all branches) for this permission number of the group's members.
        /// </summary>
        private static void RemoveUserPermission(PgSqlTransaction transaction, IDbConnection conn, ModifiedGroupPermissions element)
        {
            string query = @"DELETE FROM u_uprawnienie_uzytkownik u 
                        WHERE nr_uprawnienia = :permissionID AND u.uzyt_id IN (SELECT uzyt_id FROM uzytkownik up WHERE up.nr_profilu_uzyt = :profileID); ";
            conn.Execute(query, new { permissionID = element.Number, profileID = element.GroupID }, transaction);
        }

        /// <summary>
        /// Returns the merged list from GetDataFromDb; its exceptions are not caught here.
        /// </summary>
        public List<PermissionObject> GetAllUserPermissions(int userId, int groupId)
        {
            GetNumberOfBranches();
            var permissions = GetDataFromDb(userId, groupId);
            return permissions;
        }
        /// <summary>
        /// Counts the rows of s_filia. The result is 0 when the query fails or the count does not
        /// parse, and failures are logged.
        /// </summary>
        private int GetNumberOfBranches()
        {
            var result = 0;
            try
            {
                using (PgSqlConnection tmpConn = GetConnection())
                {
                    var _tmpComm = new PgSqlCommand("select COUNT(*) from s_filia", tmpConn);
                    using (PgSqlDataReader dr = _tmpComm.ExecuteReader())
                    {
                        while (dr != null && dr.Read())
                        {
                            int.TryParse(Convert.ToString(dr[0]), out result);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("GetNumberOgBranches", "Problem przy pobieraniu liczby fili", ex);
                return result;
            }
        }
        /// <summary>
        /// Replaces all of a user's permission rows in one transaction. It returns false when
        /// the insert reports -1 or when an error occurs; errors are logged.
        /// </summary>
        public bool SaveUserPermissionInDb(List<PermissionObject> result, int id)
        {
            try
            {
                // The outer try catches failures in opening the connection or starting the
                // transaction. The inner try rolls back failures of the delete or the insert.
                using (PgSqlConnection conn = GetConnection())
                {
                    PgSqlTransaction trans = conn.BeginTransaction();
                    try
                    {
                        // Deleting first and then inserting the full set makes the save a
                        // replacement, so an empty selection commits and leaves the user with no
                        // rows. Rows are deleted by id but inserted with each item's UserId, so
                        // the two are replaced together only when they agree.
                        RemoveOldProperties(id, conn, trans);
                        if (InsertedRows(result, conn, trans) == -1)
                        {
                            trans.Rollback();
                            return false;
                        }
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        SVLog log = new SVLog();
                        log.ZapiszBlad("SaveUserPermissionInDb", "", ex);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("SaveUserPermissionInDb", "Prawdopodobny problem z polaczeniem", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Deletes every row of the user across all branches and returns the number of rows
        /// removed.
        /// </summary>
        private int RemoveOldProperties(int id, PgSqlConnection conn, PgSqlTransaction trans)
        {
            string query = "delete from U_UPRAWNIENIE_UZYTKOWNIK u where u.uzyt_id = :id";
            var command = new PgSqlCommand(query, conn, trans);
            command.Parameters.AddWithValue("id", id);
            return command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns ExecuteNonQuery's row count. When nothing is selected for saving, it returns 0
        /// without touching the database.
        /// </summary>
        private int InsertedRows(List<PermissionObject> result, PgSqlConnection conn, PgSqlTransaction trans)
        {
            var query = CreateQuery(result);
            if (!string.IsNullOrEmpty(query))
            {
                var command = new PgSqlCommand(query, conn, trans);
                return command.ExecuteNonQuery();
            }
            return 0;
        }
        /// <summary>
        /// Stores only deviations from the group: checked 'U' entries, which are extra grants, and
        /// unchecked 'G' entries, which are group grants switched off. This matches how
        /// GetDataFromDb reads them back.
        /// </summary>
        private string CreateQuery(List<PermissionObject> objectList)
        {
            string values = string.Empty;

            foreach (var item in objectList.Where(w => (w.PermissionType == 'U' && w.Checked) || (!w.Checked && w.PermissionType == 'G')))
            {
                // For example, UserId 5 with items (12, branch 1) and (13, branch 2) builds
                // "(5,12,1), (5,13,2), ".
                values += $"({item.UserId},{item.PermNumber},{item.Branch}), ";
            }

            if (!string.IsNullOrEmpty(values))
            {
                // Removing the last two characters drops the trailing ", ", giving INSERT INTO
                // U_UPRAWNIENIE_UZYTKOWNIK values (5,12,1), (5,13,2). With no column list, each
                // triple goes in table column order.
                values = values.Remove(values.Length - 2);
                return "INSERT INTO U_UPRAWNIENIE_UZYTKOWNIK values " + values;
            }
            // An empty string tells InsertedRows to skip the insert.
            return string.Empty;
        }
    }
}
