/*
 * Reads and writes price-range rows in grupa_rabatowa_widelki, each holding a JSON data column,
 * minimum and maximum bounds and an id in widelki_id. Rows are looked up either by widelki_id or
 * by four keys stored inside the JSON: discount group, subgroup, rotation and price interval.
 * EditPosition and RemovePosition open connections through the IConnectionHandler given to the
 * constructor (SimpleConnectionHandler by default), while CreateNew and the three read methods
 * open their own from SVDBManager. Every method logs a failure and rethrows it as
 * DbOperationException carrying the original message.
 */
using Dapper;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System;
using System.Linq;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    /// <summary>
    /// zrodlo do odczytu i zapisu widelek cenowych z bazy danych
    /// </summary>
    public class DiscountRangeSource
    {
        private readonly SVLog _log;
        /// <summary>
        /// Used only by EditPosition and RemovePosition; the other methods ignore it.
        /// </summary>
        private readonly IConnectionHandler _conn;

        public DiscountRangeSource()
        {
            _log = new SVLog();
            _conn = new SimpleConnectionHandler();
        }

        /// <summary>
        /// Lets a caller supply the connection source used by EditPosition and RemovePosition.
        /// </summary>
        public DiscountRangeSource(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
        }

        /// <summary>
        /// dodaje do bazy danych nowy wiersz
        /// </summary>
        /// <param name="position">obiekt wymagany do stworzenia nowego wiersza</param>
        public void CreateNew(DiscountRangeDTO position)
        {
            var sql = @"INSERT INTO mbiz.grupa_rabatowa_widelki
                                    (data, minimum, maximum)
                                    VALUES(:json, :minimum, :maximum)";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    // position.Data is written as given, with no serialization here, next to the
                    // two bounds.
                    conn.Execute(sql, new
                    {
                        json = position.Data,
                        minimum = position.MinValue,
                        maximum = position.MaxValue
                    });
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("CreateNew", "Tworzy nową pozycje dla tabeli grupa_rabatowa_widelki", err);
                throw new DbOperationException(err.Message);
            }
        }

        /// <summary>
        /// modyfikuje wiersz w bazie danych
        /// </summary>
        /// <param name="position">obiekt zawierajacy informacje do modyfikacji inforamcji w bazie danych</param>
        public void EditPosition(DiscountRangeDTO position)
        {
            // All three columns are overwritten together; an id with no matching row changes
            // nothing and raises no error.
            var sql = @"UPDATE grupa_rabatowa_widelki 
                            SET data = :json,
                                minimum = :min,
                                maximum = :max
                            WHERE widelki_id = :id";

            try
            {
                using (var conn = _conn.Open())
                {
                    conn.Execute(sql, new
                    {
                        json = position.Data,
                        min = position.MinValue,
                        max = position.MaxValue,
                        id = position.Id
                    });
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("EditPosition", $"Edytuje pozycje dla tabeli grupa_rabatowa_widelki ID {position.Id}", err);
                throw new DbOperationException(err.Message);
            }
        }

        /// <summary>
        /// usuwa pozycje z bazy danych
        /// </summary>
        /// <param name="id">id pozycji do usuniecia</param>
        public void RemovePosition(int id)
        {
            // Deleting an id that no longer exists affects no rows and is not treated as an error.
            var sql = @"DELETE FROM grupa_rabatowa_widelki 
                                WHERE widelki_id = :id";

            try
            {
                using (var conn = _conn.Open())
                {
                    conn.Execute(sql, new
                    {
                        id = id
                    });
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("RemovePosition", $"Usuwa pozycje dla tabeli grupa_rabatowa_widelki po liscie ID ", err);
                throw new DbOperationException(err.Message);
            }
        }

        /// <summary>
        /// pobiera pozycje dla tabeli
        /// </summary>
        /// <returns>wszystkie pozycje do tej pory stworzone</returns>
        public DiscountRangeDTO[] GetAllPositions()
        {
            DiscountRangeDTO[] allPositions = new DiscountRangeDTO[0];

            // The column aliases match the DTO property names, which is how Dapper maps each
            // column.
            var sql = @"SELECT widelki_id as Id,
                                    data as Data,
                                    minimum as MinValue,
                                    maximum as MaxValue,
                                    last_modified as LastModified
                            FROM grupa_rabatowa_widelki";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    allPositions = conn.Query<DiscountRangeDTO>(sql).ToArray();
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("GetAllPositions", "Pobiera wszystkie pozycje dla tabeli grupa_rabatowa_widelki ", err);
                throw new DbOperationException(err.Message);
            }

            return allPositions.ToArray();
        }

        /// <summary>
        /// pobiera dta range od podanego id
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>dta range dla podanego id</returns>
        public DiscountRangeDTO GetDiscountRange(int id)
        {
            DiscountRangeDTO allPositions = new DiscountRangeDTO();

            var sql = @"SELECT widelki_id as Id,
                                    data as Data,
                                    minimum as MinValue,
                                    maximum as MaxValue,
                                    last_modified as LastModified
                            FROM grupa_rabatowa_widelki 
                            WHERE widelki_id = :widelki_id ";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    // QuerySingle throws when no row matches, so a missing id reaches the caller
                    // as DbOperationException rather than as an empty DTO.
                    allPositions = conn.QuerySingle<DiscountRangeDTO>(sql, new { widelki_id = id });
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje dla tabeli grupa_rabatowa_widelki od id {id} ", err);
                throw new DbOperationException(err.Message);
            }

            return allPositions;
        }

        /// <summary>
        /// pobiera widelke z bazy wed cenowych
        /// </summary>
        /// <param name="groupKey">klucz grupowania widelki</param>
        /// <returns>pozycje grupy rabatowej dla podanego klucza grupowania</returns>
        public DiscountRangeDTO GetPosition(DiscoutGroupPosition groupKey)
        {
            DiscountRangeDTO position = null;

            // nameof keeps the column aliases in step with the DTO property names if those are
            // renamed. Each parameter is cast to text because ->> yields text, so a value 2
            // matches the JSON text "2" but not "2.0".
            var sql = $@"SELECT widelki_id as {nameof(DiscountRangeDTO.Id)},
                                    data as {nameof(DiscountRangeDTO.Data)},
                                    minimum as {nameof(DiscountRangeDTO.MinValue)},
                                    maximum as {nameof(DiscountRangeDTO.MaxValue)},
                                    last_modified as {nameof(DiscountRangeDTO.LastModified)}
                            FROM grupa_rabatowa_widelki
                            WHERE data->>'DiscountGroup' = CAST(:dg AS text)
                                AND data->>'SubGroup' =  CAST(:sg AS text)
                                AND data->>'Rotation' =  CAST(:r AS text)
                                AND data->>'PriceIntervals' = CAST(:pi AS text)";
            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    // Gives null when no row matches all four keys; with several matches it gives
                    // the first one returned, and with no ORDER BY that order is not fixed.
                    position = conn.QueryFirstOrDefault<DiscountRangeDTO>(sql, new
                    {
                        dg = groupKey.DiscoutGroupId,
                        sg = groupKey.SubGroupId,
                        r = groupKey.RotationId,
                        pi = groupKey.PriceIntervalId
                    });
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje dla tabeli grupa_rabatowa_widelki po pozycji {groupKey} ", err);
                throw new DbOperationException(err.Message);
            }

            return position;
        }
    }
}
