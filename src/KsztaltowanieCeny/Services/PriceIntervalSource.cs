/*
 * Reads and writes the przedzial_cenowy table, where each price interval is stored as a JSON
 * "data" column with a last_modified stamp. Most methods take their connection from the
 * IConnectionHandler chosen at construction, but GetPriceInterval and GetPositions open their own
 * through SVDBManager. Reads either map rows with GenerateObjects helpers over a Devart reader or
 * let Dapper map the columns by name. On failure, every method logs through SVLog and rethrows a
 * DbOperationException that carries only the original message.
 */
using Dapper;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    public class PriceIntervalSource
    {
        private readonly SVLog _log;

        private readonly IConnectionHandler _conn;

        /// <summary>
        /// The parameterless constructor uses a SimpleConnectionHandler. The other constructor lets
        /// a caller supply any IConnectionHandler.
        /// </summary>
        public PriceIntervalSource()
        {
            _log = new SVLog();
            _conn = new SimpleConnectionHandler();
        }

        public PriceIntervalSource(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
        }

        public void CreateNew(PrzedzialCenowyDTO position)
        {
            // przedzial_cenowy_id is not supplied here, so the database assigns it. The JSON text
            // and the timestamp come straight from the DTO.
            string cmd = @"INSERT INTO przedzial_cenowy (data, last_modified) 
                                VALUES (:json, :currentData)";

            try
            {
                using (var connector = _conn.Open())
                {
                    // Dapper fills each ":name" placeholder from the anonymous object's property
                    // of the same name.
                    connector.Execute(cmd, new { json = position.data, currentData = position.last_modified });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("CreateNew", $"Tworzy nową pozycje dla tabeli przedzial_cenowy", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        public void EditPosition(PrzedzialCenowyDTO p)
        {
            string cmd = @"UPDATE przedzial_cenowy 
                            SET data = :json, last_modified = :date 
                            WHERE przedzial_cenowy_id = :id";
            try
            {
                using (var connector = _conn.Open())
                {
                    // Matches rows by przedzial_cenowy_id. If no row matches, nothing changes and
                    // no error is raised.
                    connector.Execute(cmd, new { json = p.data, date = p.last_modified, id = p.przedzial_cenowy_id });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("EditPosition", $"Edytuje pozycje dla tabeli przedzial_cenowy ID {p.przedzial_cenowy_id}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        public List<PrzedzialCenowyDTO> GetAllPositions()
        {
            var PricePositions = new List<PrzedzialCenowyDTO>();

            string cmd = @"SELECT przedzial_cenowy_id, data, last_modified FROM przedzial_cenowy";
            try
            {
                using (var connector = _conn.Open())
                {
                    using (var reader = new Devart.Data.PostgreSql.PgSqlCommand(cmd, connector).ExecuteReader())
                    {
                        // An empty table skips the loop and returns an empty list, not null.
                        if (reader != null && reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var price = GenerateObjects.GeneratePrzedzialCenowyDTO(reader);
                                PricePositions.Add(price);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje dla tabeli przedzial_cenowy ", ex);
                throw new DbOperationException(ex.Message);
            }
            return PricePositions;
        }

        public PrzedzialCenowyDTO GetPriceInterval(int id)
        {
            var price = new PrzedzialCenowyDTO();

            string cmd = @"SELECT przedzial_cenowy_id, data, last_modified 
                            FROM przedzial_cenowy 
                            WHERE przedzial_cenowy_id = :przedzial_cenowy_id ";
            try
            {
                // This method ignores the injected _conn and opens a separate PostgreSQL
                // connection from SVDBManager.
                using (var connector = new SVDBManager().GetConnectionPostG())
                {
                    // QuerySingle throws when the id matches zero rows or more than one row. That
                    // exception is rethrown below as DbOperationException, so the freshly created
                    // DTO above is never returned.
                    price = connector.QuerySingle<PrzedzialCenowyDTO>(cmd, new { przedzial_cenowy_id = id }); ;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje dla tabeli przedzial_cenowy od id {id} ", ex);
                throw new DbOperationException(ex.Message);
            }
            return price;
        }

        public List<PrzedzialCenowyDTO> GetPositions(DiscoutGroupPosition dgp)
        {
            var PricePositions = new List<PrzedzialCenowyDTO>();

            // The ->> operator extracts each JSON field as text, so the group, subgroup and
            // rotation ids are compared as text rather than as numbers.
            string cmd = @"SELECT przedzial_cenowy_id, data, last_modified 
                            FROM przedzial_cenowy
                            WHERE data->>'DiscoutGroup' = :dg 
                                AND data->>'SubGroup' = :sg 
                                AND data->>'Rotation' = :r ";
            try
            {
                using (var connector = new SVDBManager().GetConnectionPostG())
                {
                    // AsList turns Dapper's result into a List. No match gives an empty list.
                    PricePositions = connector.Query<PrzedzialCenowyDTO>(cmd, new { dg = dgp.DiscoutGroupId, sg = dgp.SubGroupId, r = dgp.RotationId }).AsList();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje dla tabeli przedzial_cenowy po pozycji {dgp} ", ex);
                throw new DbOperationException(ex.Message);
            }
            return PricePositions;
        }

        public List<PrzedzialCenowyDTO> GetAllPositions(int id)
        {
            var PricePositions = new List<PrzedzialCenowyDTO>();

            // Filters on the ArticleID inside the JSON. With a single parameter, "IN (:id)" acts
            // as equality. The cast to INTEGER requires ArticleID to hold integer text for the
            // rows it examines, otherwise PostgreSQL raises an error, which surfaces here as
            // DbOperationException.
            string cmd = @"SELECT przedzial_cenowy_id, data, last_modified 
                            FROM przedzial_cenowy WHERE CAST(data ->> 'ArticleID' AS INTEGER) IN (:id)";
            try
            {
                using (var connector = _conn.Open())
                {
                    var command = new Devart.Data.PostgreSql.PgSqlCommand(cmd, connector);
                    // This overload uses a raw Devart command, so the parameter is added by name
                    // instead of through Dapper.
                    command.Parameters.AddWithValue("id", id);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader != null && reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Rows are built with the WithModification generator, not the one
                                // used by the parameterless GetAllPositions.
                                var price = GenerateObjects.GeneratePrzedzialCenowyDTOWithModification(reader);
                                PricePositions.Add(price);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje dla tabeli przedzial_cenowy po ID {id} ", ex);
                throw new DbOperationException(ex.Message);
            }
            return PricePositions;
        }

        public void RemovePositions(int[] ids)
        {
            // An empty array returns before any connection is opened. A null array throws
            // NullReferenceException outside the try block, so it is not logged.
            if (ids.Length == 0)
                return;

            // Deklaracja zapytania do usuwania danych.
            string cmd = @"DELETE FROM przedzial_cenowy WHERE przedzial_cenowy_id IN :ids";
            try
            {
                // Przekazanie wskaznika do uzywanego polaczania z baza danych. 
                using (var connector = _conn.Open())
                {
                    // Dapper expands the array after IN into a parenthesized parameter list, so
                    // ids [3, 7] delete the rows whose przedzial_cenowy_id is 3 or 7.
                    connector.Execute(cmd, new { ids });
                }
            }
            catch (Exception ex)
            {
                // Zapisanie bledu geenrowanego w logu.
                _log.ZapiszBlad("RemovePositions", $"Usuwa pozycje dla tabeli przedzial_cenowy po liscie ID ", ex);
                throw new DbOperationException(ex.Message);
            }
        }
    }
}
