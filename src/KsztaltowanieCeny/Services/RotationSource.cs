/*
 * Reads and maintains rows of the Rotacja table, where grupa_id 0 marks a top-level position and
 * any other value points to a parent group. Every database call opens its own connection through
 * the IConnectionHandler and disposes it before returning; that handler is either a
 * SimpleConnectionHandler or one passed in. Removal and editing first fetch the chosen row by
 * rot_id through GetParentRotation. They then act on every row that shares its name and default
 * value. Failures are logged and rethrown as DbOperationException with the original message.
 */
using System;
using System.Linq;
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.MotoDB.Utilities.ConnectionHandler;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    public class RotationSource
    {
        private readonly SVLog _log;
        private readonly IConnectionHandler _conn;

        public RotationSource()
        {
            _log = new SVLog();
            _conn = new SimpleConnectionHandler();
        }

        /// <summary>
        /// Works like the default constructor, except that connections come from conn. A null conn
        /// fails only when a method calls Open, and that failure is then wrapped like any other.
        /// </summary>
        public RotationSource(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
        }

        public RotacjaDTO[] GetAllPositions()
        {
            string selectQuery = @"SELECT rot_id, grupa_id, nazwa_rotacji, wartosc_domyslna  
                                FROM Rotacja";
            try
            {
                using (PgSqlConnection connection = _conn.Open())
                {
                    return connection.Query<RotacjaDTO>(selectQuery).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje z tabeli Rotacja", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns only top-level rows, those with grupa_id 0.
        /// </summary>
        public RotacjaDTO[] GetParentPosition()
        {
            string selectQuery = @"SELECT rot_id, grupa_id, nazwa_rotacji, wartosc_domyslna  
                                FROM Rotacja
                                WHERE grupa_id = 0";
            try
            {
                using (PgSqlConnection connection = _conn.Open())
                {
                    return connection.Query<RotacjaDTO>(selectQuery).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetParentPosition", $"Pobiera wszystkie pozycje z tabeli Rotacja", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the rows whose grupa_id equals idOfSubGroup, that is, the children of that
        /// parent; passing 0 gives the same result as GetParentPosition.
        /// </summary>
        public RotacjaDTO[] GetAllPositions(int idOfSubGroup)
        {
            string selectQuery = @"SELECT rot_id, grupa_id, nazwa_rotacji, wartosc_domyslna  
                                FROM Rotacja
                                WHERE grupa_id = :rodzicId";
            try
            {
                using (PgSqlConnection connection = _conn.Open())
                {
                    return connection.Query<RotacjaDTO>(selectQuery, new { rodzicId = idOfSubGroup }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje z tabeli {"Rotacja"} po ID {idOfSubGroup}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// rot_id is left out of the column list. A grupa_id of 0 makes the new row a top-level
        /// position.
        /// </summary>
        public void CreateNew(RotacjaDTO p)
        {
            string insertQuery = "INSERT INTO Rotacja (nazwa_rotacji, wartosc_domyslna, grupa_id) VALUES (:name, :defaultValue, :rodzicId )";
            try
            {
                using (PgSqlConnection connection = _conn.Open())
                {
                    connection.Execute(insertQuery, new { name = p.nazwa_rotacji, 
                        defaultValue = p.wartosc_domyslna, rodzicId = p.grupa_id });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("CreateNew", "Tworzy nową pozycje dla tabeli Rotacja", ex);
                throw new DbOperationException(ex.Message);
            }

        }

        /// <summary>
        /// Each id is handled on its own: its row is read, then every row with the same name and
        /// default value is deleted, limited to the same grupa_id unless that value is 0. An id
        /// with no row deletes nothing. The ids are not grouped in one transaction here, so
        /// deletions made before a failing id are not undone by this method.
        /// </summary>
        public void RemovePositions(int[] ids)
        {
            try 
            {
                foreach(int el in ids)
                {
                    // The helpers already log and wrap their own errors, so a failure is logged
                    // again here and wrapped a second time.
                    var tRotationDTOs = GetParentRotation(el);
                    this.RemoveChildRotation(tRotationDTOs);
                }
            }
            catch(Exception ex)
            {
                _log.ZapiszBlad("RemovePositions", "Usuwa pozycje dla tabeli Rotacja dla listy ID", ex);
                throw new DbOperationException(ex.Message); 
            }
        }

        /// <summary>
        /// The select leaves out rot_id, so the returned DTOs carry only the name, default value
        /// and grupa_id, which are the values the delete and update match on. Callers use only the
        /// first row.
        /// </summary>
        private RotacjaDTO[] GetParentRotation(decimal id)
        {
            string selectQuery = @"SELECT nazwa_rotacji , wartosc_domyslna, grupa_id
                                FROM Rotacja
                                WHERE rot_id = :id";
            try
            {
                using (PgSqlConnection connection = _conn.Open())
                {
                    return connection.Query<RotacjaDTO>(selectQuery, new { id }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", $"Edytuje pozycje dla tabeli Rotacja ", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Appends the closing parenthesis of the subquery, so it must run exactly once before the
        /// query executes. An empty array takes the branch without the grupa_id clause, and the
        /// Any() check in RemoveChildRotation then skips the query.
        /// </summary>
        private void CompliteQueryToDelateRotation(RotacjaDTO[] tRotationDTOs, ref string command)
        {
            if (tRotationDTOs.Any() && tRotationDTOs.First().grupa_id != 0)
            {
                command = command + @" and grupa_id = :groupID)";
            }
            else
            {
                command = command + @")";
            }
        }

        /// <summary>
        /// Deletes by matching name and default value. For a top-level row (grupa_id 0) the group
        /// condition is dropped, so matching rows in every group are removed. For a child row the
        /// delete is limited to that row's own grupa_id. For example, a row named X with value 5
        /// and grupa_id 3 removes only the X/5 rows under parent 3.
        /// </summary>
        private void RemoveChildRotation(RotacjaDTO[] tRotationDTOs)
        {
            string removeQuery = @"DELETE FROM Rotacja 
                                    WHERE rot_id IN (SELECT rot_id FROM Rotacja 
                                                                            WHERE nazwa_rotacji = :name and wartosc_domyslna = :value";

            CompliteQueryToDelateRotation(tRotationDTOs, ref removeQuery);

            try
            {
                using (PgSqlConnection connection = _conn.Open())
                {
                    if (tRotationDTOs.Any())
                    {
                        // This test has to agree with the one in CompliteQueryToDelateRotation,
                        // because groupID is supplied only when the query text contains :groupID.
                        if (tRotationDTOs.FirstOrDefault().grupa_id != 0)
                        {
                            connection.Execute(removeQuery, new
                            {
                                name = tRotationDTOs.First().nazwa_rotacji,
                                value = tRotationDTOs.First().wartosc_domyslna,
                                groupID = tRotationDTOs.FirstOrDefault().grupa_id,
                            });
                        }
                        else
                        {
                            connection.Execute(removeQuery, new
                            {
                                name = tRotationDTOs.First().nazwa_rotacji,
                                value = tRotationDTOs.First().wartosc_domyslna
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", $"Edytuje pozycje dla tabeli Rotacja ID ", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Sets name and default value to p's values on every row that matches the old name and
        /// value, whatever its grupa_id. For example, editing a row X/5 to Y/7 turns every X/5 row
        /// in any group into Y/7. An empty lookup leaves the table untouched.
        /// </summary>
        private void EditChildRotation(RotacjaDTO[] tRotationDTOs, RotacjaDTO p)
        {
            string updateQuery = @"UPDATE Rotacja SET
                                    nazwa_rotacji = :newName , 
                                    wartosc_domyslna = :newDefaultValue 
                                    WHERE rot_id IN (SELECT rot_id FROM Rotacja 
                                                                            WHERE nazwa_rotacji = :name and wartosc_domyslna = :value)";

            try
            {
                using (PgSqlConnection connection = _conn.Open())
                {
                    if (tRotationDTOs.Any())
                    {
                        connection.Execute(updateQuery, new
                        {
                            newName = p.nazwa_rotacji,
                            newDefaultValue = p.wartosc_domyslna,
                            name = tRotationDTOs.First().nazwa_rotacji,
                            value = tRotationDTOs.First().wartosc_domyslna,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", $"Edytuje pozycje dla tabeli {"Rotacja"} ID = {p.grupa_id} ", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// p.rot_id picks the row whose current name and value are matched. p.grupa_id is not
        /// written and appears only in the log message. An error in either step is logged twice and
        /// wrapped twice.
        /// </summary>
        public void EditPosition(RotacjaDTO p)
        {
            try
            {
                RotacjaDTO[] tRotationDTOs = GetParentRotation(p.rot_id);
                EditChildRotation(tRotationDTOs, p);
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", $"Edytuje pozycje dla tabeli {"Rotacja"} ID = {p.grupa_id} ", ex);
                throw new DbOperationException(ex.Message);
            }
        }
    }
}
