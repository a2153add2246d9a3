/*
 * Reads and writes rows of the grupa_artykul PostgreSQL table, where each row keeps an article's
 * group assignment as a JSON document in the data column next to an article_id column. Reads go
 * through a data reader and Converters.CreateGruaArtykulDTO, and writes serialize a DTO with
 * Converters.ConverToJson. Each method opens its own connection from SVDBManager, so no connection
 * or transaction is shared between calls. The list form of CreateNew first calls RemovePositions
 * for the given articles and then inserts batches built by CreateInsertCommand, so an article's
 * old rows are replaced rather than added to. The read methods, RemovePositions(int[]) and
 * EditPosition only log failures, while both CreateNew methods and the two-argument
 * RemovePositions rethrow them as DbOperationException.
 */
using Dapper;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    public class ArticleGroupSource
    {
        /// <summary>
        /// Error logger; every catch block passes it the method name, a description and the
        /// exception.
        /// </summary>
        private readonly SVLog _log;

        public ArticleGroupSource()
        {
            _log = new SVLog();
        }

        /// <summary>
        /// pobiera wszystkie pozycje
        /// </summary>
        /// <returns>pozycje w tabeli</returns>
        public GrupaArtykulDTO[] GetAllPositions()
        {
            var positions = new List<GrupaArtykulDTO>();

            var sql = "SELECT * FROM grupa_artykul";

            try
            {
                // The using statements unwind in reverse order, so the reader is closed before its
                // connection.
                using (var conn = new SVDBManager().GetConnectionPostG())
                using (var data = new PgSqlCommand(sql, conn).ExecuteReader())
                {
                    // When the table is empty the loop is skipped and an empty array is returned,
                    // not null.
                    if (data != null && data.HasRows)
                    {
                        while (data.Read())
                        {
                            GrupaArtykulDTO dto = Converters.CreateGruaArtykulDTO(data);
                            positions.Add(dto);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure, from opening the connection to converting a row, is logged and
                // swallowed, so the caller gets the rows read before the error (possibly none) and
                // no exception.
                _log.ZapiszBlad("GetAllPositions", "Pobiera wszystkie pozycje z tabeli grupa_artykul", err);
            }

            return positions.ToArray();
        }

        /// <summary>
        /// pobiera wszystkie pozycje dla danego id
        /// </summary>
        /// <param name="articleId">id szukanego artykulu</param>
        /// <returns>pozycje w tabeli</returns>
        public GrupaArtykulDTO[] GetAllPositions(int articleId)
        {
            var positions = new List<GrupaArtykulDTO>();

            var sql = "SELECT * FROM grupa_artykul WHERE article_id = :id";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    var cmd = new PgSqlCommand(sql, conn);
                    // Binds the :id placeholder in the SQL; the name is given without its colon
                    // prefix.
                    cmd.Parameters.AddWithValue("id", articleId);
                    using (var data = cmd.ExecuteReader())
                    {
                        if (data != null && data.HasRows)
                        {
                            while (data.Read())
                            {
                                GrupaArtykulDTO dto = Converters.CreateGruaArtykulDTO(data);
                                positions.Add(dto);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("GetAllPositions", $"Pobiera wszystkie pozycje z tabeli grupa_artykul, podano {articleId}", err);
            }

            return positions.ToArray();
        }

        /// <summary>
        /// Builds a SELECT that pulls id and four JSON fields out as text, with one named parameter
        /// per article id. For ids 3 and 7 the list part becomes "( :id3 ),  ( :id7 ) );" with
        /// parameters id3=3 and id7=7.
        /// </summary>
        private string GetSelectQuery(IEnumerable<int> articleId, out Dapper.DynamicParameters dp)
        {
            dp = new Dapper.DynamicParameters();

            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT id, 
                        data ->> 'Rotation' AS rot, 
                        data ->> 'SubGroup' AS sg, 
                        data ->> 'DiscountGroup' AS dg, 
                        data ->> 'PriceIntervals' AS pi, 
                        data ->> 'ArticleID' AS article_id
                        FROM grupa_artykul WHERE article_id in (");
            articleId.Count();
            foreach (var artId in articleId)
            {
                sb.Append($" ( :id{artId} ), ");
                dp.Add($"id{artId}", artId);
            }
            // Drops the comma after the last item while keeping its trailing space, e.g. " ( :id7
            // ), " becomes " ( :id7 ) " before the closing ");".
            sb.Remove(sb.Length - 2, 1);
            sb.Append(");");

            return sb.ToString();
        }

        /// <summary>
        /// tworzy nowa pozycje w bazie danych
        /// </summary>
        /// <param name="p">obiekt wymagany do stworzeia nowej pozycji</param>
        public void CreateNew(GrupaArtykulDTO p)
        {
            var sql = "INSERT INTO grupa_artykul (data, article_id) VALUES (:json, :artid)";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                using (var tr = conn.BeginTransaction())
                {
                    // Old assignments for the article are deleted first, in the same transaction,
                    // so after a successful insert each article keeps only the new row, and after
                    // a failed one it keeps its old rows.
                    conn.Execute("DELETE FROM grupa_artykul where article_id = :artid", new { artid = p.ArticleID }, tr);
                    conn.Execute(sql, new
                    {
                        json = Converters.ConverToJson(p),
                        artid = p.ArticleID
                    }, tr);
                    // Commit is reached only when both statements succeeded; on an exception the
                    // transaction is disposed uncommitted, so neither the delete nor the insert
                    // takes effect.
                    tr.Commit();
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("CreateNew", $"Tworzenie nowych pozycji dla tabeli grupa_artykul, podano liste id", err);
                // The full exception goes to the log; the caller gets a DbOperationException
                // carrying only its message.
                throw new Exceptions.DbOperationException(err.Message);
            }
        }

        /// <summary>
        /// tworzy nowa pozycje w bazie danych
        /// </summary>
        /// <param name="p">obiekt wymagany do stworzeia nowej pozycji</param>
        public void CreateNew(List<GrupaArtykulDTO> p)
        {
            // The deletes run in their own batches and connections before any insert, and
            // RemovePositions only logs its failures, so the inserts still run if some old rows
            // were not removed. An empty list does nothing: RemovePositions returns at once and
            // the loop never runs.
            RemovePositions(p.Select(x => x.ArticleID).ToArray());

            // Inserts in batches of 200 rows, each as one multi-row INSERT on a fresh connection;
            // a failed batch is logged and the loop moves on to the next, then the last error is
            // thrown to the caller.
            Exception blad = null;
            // Example: 450 items give batches at i = 0, 200 and 400 with 200, 200 and 50 rows.
            // Nothing spans batches, so rows from batches already written stay in the table when a
            // later one fails.
            for (int i = 0; i < p.Count; i += 200)
            {

                string sql = CreateInsertCommand(p.Skip(i).Take(200).ToList(), out var dp);

                try
                {
                    using (var conn = new SVDBManager().GetConnectionPostG())
                    {
                        conn.Execute(sql, dp);
                    }
                }
                catch (Exception err)
                {
                    _log.ZapiszBlad("CreateNew", $"Tworzenie nowych pozycji dla tabeli grupa_artykul, podano liste id", err);
                    blad = err;
                }
            }
            if (blad != null) throw new Exceptions.DbOperationException(blad.Message);
        }

        /// <summary>
        /// Builds one multi-row INSERT for the given DTOs. Parameter names use the list index, not
        /// the article id, so they stay unique even when an article appears twice. For two items
        /// the text is "VALUES  (:json0,:artId0),  (:json1,:artId1) ".
        /// </summary>
        public string CreateInsertCommand(List<GrupaArtykulDTO> p, out Dapper.DynamicParameters dp)
        {
            var sb = new StringBuilder();
            dp = new Dapper.DynamicParameters();

            sb.Append(@"INSERT INTO grupa_artykul (data, article_id) VALUES ");
            for (int i = 0; i < p.Count; i++)
            {
                var strJson = Converters.ConverToJson(p[i]);
                sb.Append($" (:json{i},:artId{i}), ");
                dp.Add($"json{i}", strJson);
                dp.Add($"artId{i}", p[i].ArticleID);
            }

            // Removes the comma after the last values tuple, leaving its trailing space.
            sb.Remove(sb.Length - 2, 1);

            return sb.ToString();
        }

        /// <summary>
        /// usuwa wskazane pozycje z bazy danych
        /// </summary>
        /// <param name="ids">lista pozycji do usuniecia</param>
        public void RemovePositions(int[] ids)
        {
            // An empty array returns before any connection is opened.
            if (ids.Length == 0) return;
            // Deletes in chunks of 500 ids, each on a fresh connection; 1200 ids give chunks of
            // 500, 500 and 200.
            for (int i = 0; i < ids.Length; i += 500)
            {
                var sql = @"DELETE FROM grupa_artykul where article_id IN :ids ";
                try
                {
                    using (var conn = new SVDBManager().GetConnectionPostG())
                    {
                        var x = ids.Skip(i).Take(500).ToList();
                        // Dapper expands the list parameter into one parameter per element for the
                        // IN clause.
                        conn.Execute(sql, new
                        {
                            ids = x
                        });
                    }
                }
                catch (Exception err)
                {
                    // A failed chunk is logged and the loop goes on to the next one; no exception
                    // reaches the caller.
                    _log.ZapiszBlad("RemovePositions", $"Usuwanie pozycji dla tabeli grupa_artykul, podano liste id", err);
                }
            }
        }

        /// <summary>
        /// usuwa wskazane pozycje z bazy danych
        /// </summary>
        /// <param name="ids">lista pozycji do usuniecia</param>
        public void RemovePositions(int[] ids, string name)
        {
            // Deletes rows whose JSON field named by name, cast to integer, is in ids. With name
            // "ArticleID" and ids {4, 9}, rows whose data->>'ArticleID' is 4 or 9 go. All ids go
            // in one statement with no chunking, and a field holding non-numeric text makes the
            // cast, and so the whole statement, fail.
            if (ids.Length == 0) return;

            var sql = @"DELETE FROM grupa_artykul where CAST(data->> :name as INTEGER) IN :ids ";
            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    conn.Execute(sql, new
                    {
                        name = name,
                        ids = ids
                    });
                }
            }
            catch (Exception err)
            {
                _log.ZapiszBlad("RemovePositions", $"Usuwanie pozycji dla tabeli grupa_artykul, podano liste id", err);
                throw new Exceptions.DbOperationException(err.Message);
            }
        }

        /// <summary>
        /// aktualziuje obiekt
        /// </summary>
        /// <param name="p">obiekt do zaktualziowania</param>
        public void EditPosition(GrupaArtykulDTO p)
        {
            // Only the data column is rewritten; the article_id column keeps its stored value.
            // When no row has the given id, nothing changes and no error is raised.
            var sql = @"UPDATE grupa_artykul SET 
                                        data = :newData 
                            WHERE id = :id";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    // The row to update is picked by its id column, the ID the read methods give.
                    conn.Execute(sql, new
                    {
                        newData = Converters.ConverToJson(p),
                        id = p.ID
                    });
                }
            }
            catch (Exception err)
            {
                // Failures are logged and not rethrown, so the caller cannot tell whether the
                // update happened.
                _log.ZapiszBlad("EditPosition", $"Usuwanie pozycji dla tabeli grupa_artykul, podano liste id", err);
            }
        }
    }
}
