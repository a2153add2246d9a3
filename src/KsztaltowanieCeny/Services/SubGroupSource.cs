/*
 * Manages discount subgroups in the grupa_rabatowa table, where rodzic_id links each row to a
 * parent. Edits and deletes are not limited to one gr_id. The public method first loads the target
 * row by gr_id through GetParentSubGroup. A private helper then applies the change to every row
 * with the same nazwa_grupy and domyslny_rabat, and a delete also matches the parent when that is
 * nonzero. Each query opens its own connection from the IConnectionHandler, logs failures through
 * SVLog and rethrows them as DbOperationException.
 */
using Dapper;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using System;
using System.Linq;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    public class SubGroupSource
    {
        private readonly SVLog _log;

        private readonly IConnectionHandler _conn;

        public SubGroupSource()
        {
            _log = new SVLog();
            _conn = new SimpleConnectionHandler();
        }

        public SubGroupSource(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
        }

        // when new sub group was created
        public void CreateNew(PodgrupaRabatowaDTO position)
        {
            // New rows are always stored with czy_nowa = false. gr_id is left to the database.
            string cmd = @"INSERT INTO grupa_rabatowa (nazwa_grupy, domyslny_rabat , rodzic_id, czy_nowa) 
                                VALUES (:name, :defaultValue, :parent, false)";

            try
            {
                using (var connector = _conn.Open())
                {
                    connector.Execute(cmd, new
                    {
                        name = position.nazwa_grupy,
                        defaultValue = position.domyslny_rabat,
                        parent = position.rodzic_id
                    });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("CreateNew", $"Tworzy nowa pozycje dla tabeli grupa_rabatowa", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        public void EditPosition(PodgrupaRabatowaDTO p)
        {
            try
            {
                // Returns the current name and default discount of row gr_id, which become the
                // match keys for the update. If no row exists, the array is empty and
                // EditChildSubGroup changes nothing.
                var subGroup = GetParentSubGroup(p.gr_id);

                EditChildSubGroup(subGroup, p);
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", $"Edytuje pozycje dla tabeli {"grupa_rabatowa"} ID = {p.gr_id}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        public PodgrupaRabatowaDTO[] GetAllPositions(int idOfParent)
        {
            string cmd = @"SELECT gr_id, rodzic_id, nazwa_grupy,
                            domyslny_rabat FROM grupa_rabatowa WHERE rodzic_id = :parent ";

            try
            {
                using (var connector = _conn.Open())
                {
                    // Returns the direct children of the given parent only. A parent with no
                    // children yields an empty array.
                    return connector.Query<PodgrupaRabatowaDTO>(cmd, new { parent = idOfParent }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera pozycje dla tabeli {"grupa_rabatowa"} ID = {idOfParent}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Pobranie wszystkich danych klasy domyslny rabat lub danych zwiazanych z oseniem .
        /// </summary>
        public PodgrupaRabatowaDTO[] GetParentPosition()
        {
            string cmd = @"SELECT 
                                gr_id, 
                                rodzic_id,                                   
                                nazwa_grupy, 
                                domyslny_rabat, 
                                czy_nowa  
                              FROM 
                                grupa_rabatowa
                              WHERE gr_id = 0";

            try
            {
                using (var connector = _conn.Open())
                {
                    // Returns the row or rows whose gr_id is 0, the node this file treats as the
                    // root.
                    return connector.Query<PodgrupaRabatowaDTO>(cmd).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetParentPosition", "Pobiera wszystkie pozycje z tabeli grupa_rabatowa", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Pobranie wszystkich danych klasy domyslny rabat lub danych zwiazanych z oseniem .
        /// </summary>
        public PodgrupaRabatowaDTO[] GetAllPositions()
        {
            // Zapytanie do bazy danych o niezbedne informacje.
            string cmd = @"SELECT 
                                gr_id, 
                                nazwa_grupy, 
                                domyslny_rabat, 
                                rodzic_id,
                                czy_nowa
                             FROM 
                                grupa_rabatowa 
                             WHERE 
                                rodzic_id IS NOT NULL";

            // Rows with a NULL rodzic_id are excluded. A root stored with rodzic_id 0 is still
            // included, because 0 is not NULL.
            try
            {
                using (var connector = _conn.Open())
                {
                    return connector.Query<PodgrupaRabatowaDTO>(cmd).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", "Pobiera wszystkie pozycje dla tabeli grupa_rabatowa", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        private PodgrupaRabatowaDTO[] GetParentSubGroup(decimal id)
        {
            // gr_id is not selected, so the returned DTOs keep the default gr_id. Callers read
            // only nazwa_grupy, domyslny_rabat and rodzic_id.
            string cmd = @"SELECT 
                                nazwa_grupy , 
                                domyslny_rabat ,
                                rodzic_id,
                                czy_nowa
                              FROM 
                                grupa_rabatowa
                                WHERE gr_id = :id";

            try
            {
                using (var connector = _conn.Open())
                {
                    return connector.Query<PodgrupaRabatowaDTO>(cmd, new { id = id }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", "Edytuje pozycje dla tabeli domyslny_rabat ", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Closes the subquery that RemoveChildSubGroup leaves open. For a first row with rodzic_id
        /// 5, it appends " and rodzic_id = :parentID)". For rodzic_id 0 or an empty array, it
        /// appends only ")". Without either suffix, the SQL has an unbalanced parenthesis.
        /// </summary>
        private void CompliteQueryToDelateSubGroup(PodgrupaRabatowaDTO[] tSubGroup, ref string command)
        {
            // check if this is root
            if (tSubGroup.Any() && tSubGroup.FirstOrDefault().rodzic_id != 0)
                command = command + " and rodzic_id = :parentID)";
            else
                command = command + ")";
        }

        private void RemoveChildSubGroup(PodgrupaRabatowaDTO[] tSubGroup)
        {
            // The parenthesis of this subquery is deliberately left open, and
            // CompliteQueryToDelateSubGroup completes it.
            string cmd = @"DELETE FROM grupa_rabatowa 
                                    WHERE gr_id IN (SELECT gr_id FROM grupa_rabatowa 
                                                                            WHERE nazwa_grupy = :name and domyslny_rabat = :value";

            // creat query
            CompliteQueryToDelateSubGroup(tSubGroup, ref cmd);

            try
            {
                using (var connector = _conn.Open())
                {
                    // The parameter sets below must follow the same rodzic_id test as
                    // CompliteQueryToDelateSubGroup, so that :parentID is supplied exactly when
                    // the SQL contains it. An empty array executes nothing.
                    if (tSubGroup.Any())
                    {
                        if (tSubGroup.FirstOrDefault().rodzic_id != 0)
                            connector.Execute(cmd, new { name = tSubGroup.First().nazwa_grupy, value = tSubGroup.First().domyslny_rabat, parentID = tSubGroup.FirstOrDefault().rodzic_id });
                        else
                            connector.Execute(cmd, new { name = tSubGroup.First().nazwa_grupy, value = tSubGroup.First().domyslny_rabat });
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", "Edytuje pozycje dla tabeli grupa_rabatowa ID ", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        private void EditChildSubGroup(PodgrupaRabatowaDTO[] tRotationDTOs, PodgrupaRabatowaDTO p)
        {
            // Every row sharing the old name and default discount is updated, whatever its parent.
            // For example, if rows 12 and 30 are both named "A" with discount 5, editing row 12 to
            // "B" and 7 also changes row 30.
            string cmd = @"UPDATE grupa_rabatowa SET
                                    nazwa_grupy = :newName , 
                                    domyslny_rabat = :newDefaultValue 
                                    WHERE gr_id IN (SELECT gr_id FROM grupa_rabatowa 
                                                                            WHERE nazwa_grupy = :name and domyslny_rabat = :value)";
            try
            {
                using (var connector = _conn.Open())
                {
                    // Only the first looked-up row supplies the old values. An empty lookup leaves
                    // the table unchanged.
                    if (tRotationDTOs.Any())
                    {
                        connector.Execute(cmd,
                            new
                            {
                                newName = p.nazwa_grupy,
                                newDefaultValue = p.domyslny_rabat,
                                name = tRotationDTOs.First().nazwa_grupy,
                                value = tRotationDTOs.First().domyslny_rabat
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", "Edytuje pozycje dla tabeli grupa_rabatowa ", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Usuniecie danych kilku pozycji dla tabeli grupa rabatowa.
        /// </summary>
        /// <param name="ids"> Pozycje w tablicy.</param>
        public void RemovePositions(int[] ids)
        {
            // Each id is handled in turn. An id with no row yields an empty lookup and is skipped.
            // An id whose row was already deleted as a match for an earlier id also finds nothing.
            try
            {
                // Otwarcie polaczenia z baza danych.
                using (_conn.Open())
                {
                    // Usuwanie podgrup wszytskich zaznaczonych.
                    foreach (int id in ids)
                    {
                        // The lookup and the delete each open their own connection from _conn.
                        // They do not use the one opened just above.
                        var subGroups = GetParentSubGroup(id);
                        // Deletes every row matching the looked-up name and discount. This can
                        // include rows whose ids were not passed in.
                        RemoveChildSubGroup(subGroups);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("RemovePositions", "Usuwa pozycje dla tabeli grupa_rabatowa", ex);
                throw new DbOperationException(ex.Message);
            }
        }
    }
}
