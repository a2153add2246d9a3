/*
 * Reads and changes rows of the grupa_rabatowa table, which holds discount groups as a tree. Rows
 * with a null rodzic_id are top-level groups, and the other rows hang under a parent id.
 * Connections come from an IConnectionHandler, either injected or a SimpleConnectionHandler by
 * default, and each method opens and disposes its own connection. Queries map columns to
 * DiscountGroupDTO by alias, and any failure is logged and rethrown as DbOperationException with
 * the original message.
 */
using System;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Extensions;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    public class DiscountGroupSource
    {
        private readonly SVLog _log;
        /// <summary>
        /// Source of connections; passing a different handler through the second constructor makes
        /// the same queries run over the connections that handler opens.
        /// </summary>
        private readonly IConnectionHandler _conn;

        public DiscountGroupSource()
        {
            _log = new SVLog();
            // Default handler used when the parameterless constructor is called.
            _conn = new SimpleConnectionHandler();
        }

        public DiscountGroupSource(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
        }

        /// <summary>
        /// Returns only the top-level groups, those whose rodzic_id is null.
        /// </summary>
        public DiscountGroupDTO[] GetAllPositions()
        {
            string query = @"SELECT 
                                gr_id as ID, 
                                nazwa_grupy as GroupName, 
                                domyslny_rabat as DefaultValue,
                                czy_nowa as CzyNowa
                            FROM grupa_rabatowa
                            WHERE rodzic_id is null";

            try
            {
                using (var databaseConnection = _conn.Open())
                {
                    return databaseConnection.Query<DiscountGroupDTO>(query).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", "Pobiera wszystkie pozycje z tabeli grupa_rabatowa", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the direct children of group idOfParent; neither the parent itself nor deeper
        /// descendants are included.
        /// </summary>
        public DiscountGroupDTO[] GetAllPositions(int idOfParent)
        {
            string query = @"SELECT 
                                gr_id as ID, 
                                nazwa_grupy as GroupName, 
                                domyslny_rabat as DefaultValue,
                                czy_nowa as CzyNowa
                            FROM grupa_rabatowa
                            WHERE rodzic_id = :parent";
            try
            {
                using (var databaseConnection = _conn.Open())
                {
                    return databaseConnection.Query<DiscountGroupDTO>(query, new {parent = idOfParent}).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera pozycje z tabeli grupa_rabatowa dla id {idOfParent}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Inserts a group with the name and default value taken from position, always with
        /// czy_nowa set to false. No rodzic_id is given, so that column takes whatever the table
        /// supplies for it.
        /// </summary>
        public void CreateNew(DiscountGroupDTO position)
        {
            string query = "INSERT INTO grupa_rabatowa (nazwa_grupy, domyslny_rabat, czy_nowa) VALUES (:name, :defaultValue, false)";
            try
            {
                using (var databaseConnection = _conn.Open())
                {
                    databaseConnection.Execute(query, new {name = position.GroupName, defaultValue = position.DefaultValue});
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("CreateNew", "Tworzy nowa pozycje dla tabeli grupa_rabatowa ", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// The DELETE text is built by the int[] extension RemovePositions from the table and key
        /// column names, and it runs without parameters.
        /// </summary>
        public void RemovePositions(int[] ids)
        {
            string query = $"{ids.RemovePositions("grupa_rabatowa", "gr_id")}";
            try
            {
                using (var databaseConnection = _conn.Open())
                {
                    databaseConnection.Execute(query);
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("RemovePositions", "Usuwa pozycje dla tabeli grupa_rabatowa bazujac na podanych ID", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Updates the name and default value of the row whose gr_id equals position.ID; if no such
        /// id exists, no row changes.
        /// </summary>
        public void EditPosition(DiscountGroupDTO position)
        {
            string query = @"UPDATE grupa_rabatowa SET 
                                nazwa_grupy = :newName , 
                                domyslny_rabat = :newDefaultValue
                                WHERE gr_id = :id";
            try
            {
                using (var databaseConnection = _conn.Open())
                {
                    databaseConnection.Execute(query, new { newName = position.GroupName, newDefaultValue = position.DefaultValue, id = position.ID});
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", $"Edytuje pozycje dla tabeli grupa_rabatowa ID {position.ID}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the first group with exactly that name, or null when there is none. The query
        /// has no ORDER BY, so when names are duplicated the database decides which row comes
        /// first.
        /// </summary>
        public DiscountGroupDTO GetPositionByGroupName(string groupName)
        {
            string query = @"SELECT 
                                gr_id as ID, 
                                nazwa_grupy as GroupName, 
                                domyslny_rabat as DefaultValue,
                                czy_nowa as CzyNowa
                            FROM grupa_rabatowa
                            where nazwa_grupy = :groupName";
            try
            {
                using (var databaseConnection = _conn.Open())
                {
                    var result = databaseConnection.Query<DiscountGroupDTO>(query, new { groupName }).ToArray();
                    if(result.Length >0)
                        return result[0];
                    return null;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera pozycje z tabeli grupa_rabatowa dla grupy {groupName}", ex);
                throw new DbOperationException(ex.Message);
            }
        }
    }
}
