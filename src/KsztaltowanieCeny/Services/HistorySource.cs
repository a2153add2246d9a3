/*
 * Reads and writes rows of the ksztaltowanie_ceny_historia table, where each row records one
 * article's old and new price under a change id that groups a batch, and whole batches can be
 * reversed by inserting mirrored rows. Each public method opens its own PostgreSQL connection and
 * runs Dapper queries. On any exception it logs through the shared SVLog and rethrows a
 * DbOperationException that carries only the message. Writes first reserve a change id from
 * GenerateNumber, which reads the next value of a database sequence on a separate connection and
 * formats it by document type, then insert rows tagged with that id. Reads return rows by change
 * id, or summaries grouped by date range.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.MotoDB.KsztaltowanieCeny.Models;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Extensions;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    /// <summary>
    /// Holds no state besides the logger; each call builds its own connection and commits or
    /// discards its own work, so an instance can be created per use.
    /// </summary>
    public class HistorySource
    {
        /// <summary>
        /// Used by every catch block. A failure inside GenerateNumber, when it is called within
        /// another method's try block, is logged once by each catch and wrapped twice.
        /// </summary>
        private readonly SVLog _log;

        public HistorySource()
        {
            this._log = new SVLog();
        }

        /// <summary>
        /// Inserts one row under a newly generated History change id. The DTO's own change_id is
        /// not written, only logged on failure, so each call starts a separate change of one row.
        /// </summary>
        public void CreateNew(HistoriaDTO h)
        {
            string Query = @"INSERT INTO ksztaltowanie_ceny_historia (date_time, index, prefix, name, old_value,
                                new_value, user_id,  change_id, article_id) 
                                VALUES (:dateTime, :index, :prefix, :name, :oldPrice, :newPrice, :userId, :changeId, :artId)";

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    // The number is taken before the insert runs, so a failed insert still uses up
                    // a sequence value.
                    string changeId = GenerateNumber(MotoDB.KsztaltowanieCeny.Models.DocumentType.History);

                    c.Execute(Query,
                       new
                       {
                           dateTime = h.date_time,
                           index = h.index,
                           prefix = h.prefix,
                           name = h.name,
                           oldPrice = h.old_value,
                           newPrice = h.new_value,
                           userId = h.user_id,
                           changeId = changeId,
                           artId = h.article_id
                       });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(CreateNew), $@"Tworzenie nowej pozycji w tabeli ksztaltowanie_ceny_historia, id = {h.id}, index = {h.index}, prefix = {h.prefix}, name = {h.name}, 
                                                old value = {h.new_value}, old value {h.old_value}, user = {h.user_id}, changeId = {h.change_id}, article = {h.article_id}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Computes new prices for every article the filter selects, in a single INSERT ... SELECT,
        /// and records each real change as a history row. No article price is updated here; only
        /// history is written.
        /// </summary>
        public void SavePricesToHistory(FiltersDTO filter, int UserID)
        {
            // Each article joins its group record, whose JSON data names the discount group,
            // subgroup and rotation. A price range applies only when all three match and PriceFrom
            // <= base price < PriceTO, so a base price equal to PriceTO falls outside that range.
            // An article matching several ranges or group records yields one row per match.
            string Query;
            
                 // The CASE takes the first source that applies: a zero base price keeps the
                 // current price, then the range's DefaultValue, the rotation default, the
                 // subgroup discount and finally the group discount. A zero at any level stops the
                 // search and keeps the current price. A percentage p gives ROUND((p + 100) * base
                 // / 100 * modifier, 2); for example p = 20, base 50 and modifier 1.1 give 60 *
                 // 1.1 = 66.00. DefaultValue is compared as text, so only the exact string '0'
                 // counts as zero.
                 Query = @" 
                    INSERT INTO ksztaltowanie_ceny_historia (date_time, index, prefix, 
                                    name, old_value, new_value, user_id, change_id, article_id ) 
                    SELECT NOW() AS date_time, a.indeks, a.prefiks, a.nazwa AS name, a.podstawowa_cena_zbytu AS old_value, 
                        CASE 
        	               WHEN a.cena_bazowa = 0
        		                THEN podstawowa_cena_zbytu
        	                WHEN pc.data->>'DefaultValue' IS NOT NULL AND pc.data->>'DefaultValue' <> '0' 
                                THEN ROUND(((((CAST(pc.data->>'DefaultValue' AS decimal(9,2)) + 100) * a.cena_bazowa) / 100) * :priceModifier ), 2)
                            WHEN pc.data->>'DefaultValue' = '0' 
                                THEN podstawowa_cena_zbytu
        	                WHEN r.wartosc_domyslna IS NOT NULL AND r.wartosc_domyslna <> 0 
        		                THEN ROUND(((((r.wartosc_domyslna + 100) * a.cena_bazowa) / 100)  * :priceModifier ), 2)
                            WHEN r.wartosc_domyslna = 0 
                                THEN podstawowa_cena_zbytu
        	                WHEN sgr.domyslny_rabat IS NOT NULL AND sgr.domyslny_rabat <> 0
        		                THEN ROUND(((((sgr.domyslny_rabat + 100) * a.cena_bazowa) / 100)  * :priceModifier  ), 2)
        	                WHEN sgr.domyslny_rabat = 0
                                THEN podstawowa_cena_zbytu
        	                WHEN gr.domyslny_rabat IS NOT NULL AND gr.domyslny_rabat <> 0
        		                THEN ROUND(((((gr.domyslny_rabat + 100) * a.cena_bazowa) / 100)  * :priceModifier ), 2)
        	                WHEN gr.domyslny_rabat = 0
        		                THEN podstawowa_cena_zbytu
        	                ELSE a.podstawowa_cena_zbytu 
                        END AS NewPrice, 
                        :userID::int, :changeId::varchar(40), 
                        a.art_id
                       FROM mbiz.artykul as a
                       LEFT JOIN mbiz.grupa_artykul ag ON a.art_id = ag.article_id
                       LEFT JOIN mbiz.grupa_rabatowa gr ON gr.gr_id = CAST(ag.data->>'DiscountGroup' AS int)
                       LEFT JOIN mbiz.grupa_rabatowa sgr ON sgr.gr_id = CAST(ag.data->>'SubGroup' AS int)
                       LEFT JOIN mbiz.rotacja r ON r.rot_id = CAST(ag.data->>'Rotation' AS int)
                       LEFT JOIN mbiz.przedzial_cenowy pc ON CAST(pc.data->>'DiscoutGroup' AS int) = CAST(ag.data->>'DiscountGroup' AS int)
       							        AND CAST(pc.data->>'SubGroup' AS int) = CAST(ag.data->>'SubGroup' AS int)
       							        AND CAST(pc.data->>'Rotation' AS int) = CAST(ag.data->>'Rotation' AS int)
                                                    AND CAST(pc.data->> 'PriceFrom' AS decimal) <= a.cena_bazowa
                                                    AND a.cena_bazowa < CAST(pc.data->> 'PriceTO' AS decimal)
                        " + filter.CreateWhereArticleStatement(out var parameters) + @"
                        AND ag.article_id IS NOT NULL
                        AND aktualizacja_ceny_detal = 'T'
                        AND a.podstawowa_cena_zbytu <> CASE 
        	                                       WHEN a.cena_bazowa = 0
        		                                        THEN podstawowa_cena_zbytu
        	                                        WHEN pc.data->>'DefaultValue' IS NOT NULL AND pc.data->>'DefaultValue' <> '0' 
                                                        THEN ROUND(((((CAST(pc.data->>'DefaultValue' AS decimal(9,2)) + 100) * a.cena_bazowa) / 100) * :priceModifier ), 2)
                                                    WHEN pc.data->>'DefaultValue' = '0' 
                                                        THEN podstawowa_cena_zbytu
        	                                        WHEN r.wartosc_domyslna IS NOT NULL AND r.wartosc_domyslna <> 0 
        		                                        THEN ROUND(((((r.wartosc_domyslna + 100) * a.cena_bazowa) / 100)  * :priceModifier ), 2)
                                                    WHEN r.wartosc_domyslna = 0 
                                                        THEN podstawowa_cena_zbytu
        	                                        WHEN sgr.domyslny_rabat IS NOT NULL AND sgr.domyslny_rabat <> 0
        		                                        THEN ROUND(((((sgr.domyslny_rabat + 100) * a.cena_bazowa) / 100)  * :priceModifier  ), 2)
        	                                        WHEN sgr.domyslny_rabat = 0
                                                        THEN podstawowa_cena_zbytu
        	                                        WHEN gr.domyslny_rabat IS NOT NULL AND gr.domyslny_rabat <> 0
        		                                        THEN ROUND(((((gr.domyslny_rabat + 100) * a.cena_bazowa) / 100)  * :priceModifier ), 2)
        	                                        WHEN gr.domyslny_rabat = 0
        		                                        THEN podstawowa_cena_zbytu
        	                                        ELSE a.podstawowa_cena_zbytu 
                                                END; ";

            
            PgSqlTransaction t = null;
            // The parameters object exists only after CreateWhereArticleStatement runs while Query
            // is built, so userID and changeId are added to it afterwards. The filter fragment is
            // placed before the fixed AND conditions, so it has to open the WHERE clause.
            parameters.Add("userID", UserID);

            // A modifier of exactly 1 gives a plain History id; any other value gives a
            // HistoryPriceModifier id built with the modifier passed in.
            DocumentType docType = this.DefineDocumentType(filter);

            // This runs before the try block; GenerateNumber logs and wraps its own failures, and
            // the value is used up even if the insert later fails.
            parameters.Add("changeId", GenerateNumber(docType, filter.PriceModifier));

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    // The transaction wraps the single statement; if Execute throws, Commit is
                    // skipped and none of the rows are kept.
                    t = c.BeginTransaction();

                    // All inserted rows share NOW() and one change id. The repeated CASE in the
                    // WHERE clause skips articles whose computed price equals the current one, so
                    // if no price changes, nothing is inserted.
                    c.Execute(Query, parameters, t);

                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(SavePricesToHistory), $@"Tworzenie nowej pozycji w tabeli ", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Writes a batch in one transaction under one shared History change id. Name, old value
        /// and article id are looked up in artykul by prefix and index at insert time, so those DTO
        /// fields are ignored and the old value is the article's current price.
        /// </summary>
        public void CreateNew(HistoriaDTO[] h)
        {
            // Each lookup casts prefix and index to varchar(3) and varchar(35). An unmatched pair
            // makes each subquery yield NULL, and more than one matching article makes PostgreSQL
            // reject the subquery, which fails the whole batch.
            string Query = @"INSERT INTO ksztaltowanie_ceny_historia (date_time, index, prefix, 
                                    name, 
                                    old_value, 
                                    new_value, user_id, change_id, 
                                    article_id ) 
                                VALUES ( :dateTime, :index, :prefix, 
                                    ( SELECT nazwa FROM artykul WHERE prefiks = :prefix::varchar(3) AND indeks = :index::varchar(35) ), 
                              ( SELECT podstawowa_cena_zbytu FROM artykul WHERE prefiks = :prefix::varchar(3) AND indeks = :index::varchar(35) ), 
                          	    :newValue, :userID, :changeID,  
                              ( SELECT art_id FROM artykul WHERE prefiks = :prefix::varchar(3) AND indeks = :index::varchar(35) ) ); ";

            // Counts completed inserts so the catch can log the element that failed; it stays 0
            // for failures before the loop, which then log the first element.
            int counter = 0;          //licznik diagnostyczny

            PgSqlTransaction t = null;

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    t = c.BeginTransaction();

                    // The number is taken on a separate connection after the transaction has
                    // opened, so it stays used even when the batch is not committed. An empty
                    // array still takes a number and commits an empty transaction.
                    var changeID = GenerateNumber(MotoDB.KsztaltowanieCeny.Models.DocumentType.History);

                    foreach (HistoriaDTO historyPosition in h)
                    {
                        // Each DTO's own date_time is written, so rows of one batch may carry
                        // different times and then show as separate lines in
                        // GetAllPositionsSimpleView.
                        c.Execute(Query,
                           new
                           {
                               dateTime = historyPosition.date_time,
                               index = historyPosition.index,
                               prefix = historyPosition.prefix,
                               newValue = historyPosition.new_value,
                               userID = historyPosition.user_id,
                               changeID = changeID
                           }, t);

                        counter++;
                    }

                    // Commit is reached only when every element was inserted; any exception skips
                    // it, so the batch is kept whole or not at all.
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(CreateNew), $@"Tworzenie nowej pozycji w tabeli ksztaltowanie_ceny_historia, id = {h[counter].id}, index = {h[counter].index}, prefix = {h[counter].prefix}, name = {h[counter].name}, 
                                                old value = {h[counter].new_value}, old value {h[counter].old_value}, user = {h[counter].user_id}, changeId = {h[counter].change_id}, article = {h[counter].article_id}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the data fields of the row with the given id, leaving date_time and change_id
        /// as they were. An id with no row updates nothing and raises no error, since the affected
        /// count is discarded.
        /// </summary>
        public void Edit(HistoriaDTO h)
        {
            var Query = @"UPDATE ksztaltowanie_ceny_historia SET index = :index, prefix = :prefix, name = :name,
                                old_value = :oldValue, new_value = :newValue, user_id = :user, article_id = :articleId 
                                WHERE id = :id";

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    c.Execute(Query,
                       new
                       {
                           index = h.index,
                           prefix = h.prefix,
                           name = h.name,
                           oldValue = h.old_value,
                           newValue = h.new_value,
                           user = h.user_id,
                           id = h.id,
                           articleId = h.article_id
                       });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(Edit), $@"Edytowanie pozycji w tabeli ksztaltowanie_ceny_historia, id = {h.id}, index = {h.index}, prefix = {h.prefix}, name = {h.name}, 
                                                old value = {h.new_value}, old value {h.old_value}, user = {h.user_id}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        public HistoriaDTO[] GetAllPositions(IEnumerable<string> changesID)
        {
            // Returning early skips the database round trip for an empty list.
            if (changesID.Any() == false) { return new HistoriaDTO[] { }; }

            // Dapper expands IN :changesID into one parameter per element. The inner join to
            // mbiz.uzytkownik drops rows whose user_id has no user, and the user_name alias names
            // the joined column for mapping.
            var Query = @"SELECT change_id, date_time, index, prefix, name, new_value,
                                old_value, user_id, id, u.nazwisko_imie as user_name, article_id  
                            FROM ksztaltowanie_ceny_historia, mbiz.uzytkownik u 
                            WHERE u.uzyt_id = user_id AND change_id IN :changesID ";

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    return c.Query<HistoriaDTO>(Query, new
                    {
                        changesID = changesID
                    }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(GetAllPositions), $@"Pobieranie wszystkich pozycji dla tabeli ksztaltowanie_ceny_historia, changeIDs = {changesID.InClause()}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Runs the same query for a single change id; a null or unknown id simply returns an empty
        /// array.
        /// </summary>
        public HistoriaDTO[] GetAllPositions(string changeID)
        {
            var Query = @"SELECT change_id, date_time, index, prefix, name, new_value,
                                old_value, user_id, id, u.nazwisko_imie as user_name, article_id  
                            FROM ksztaltowanie_ceny_historia, mbiz.uzytkownik u
                            WHERE u.uzyt_id = user_id AND change_id = :changeID";

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    return c.Query<HistoriaDTO>(Query, new
                    {
                        changeID = changeID
                    }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(GetAllPositions), $@"Pobieranie wszystkich pozycji dla tabeli ksztaltowanie_ceny_historia po change_id = {changeID}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns one summary line per change id and date_time, with its row count and user,
        /// ordered by time. Rows written by SavePricesToHistory share one NOW() value, so each such
        /// batch forms one line.
        /// </summary>
        public HistorySimple[] GetAllPositionsSimpleView(KsztaltowanieCenyHistoryFilters filter)
        {
            var Query = @"SELECT change_id, date_time, COUNT(change_id), u.nazwisko_imie, user_id 
                                FROM ksztaltowanie_ceny_historia, uzytkownik u 
                                WHERE date_time BETWEEN :dateFrom AND :dateTo AND u.uzyt_id = user_id 
                                GROUP BY change_id, date_time, u.nazwisko_imie, user_id 
                                ORDER BY date_time ;";

            // A DateTo at midnight becomes 23:59:00 of that day, so rows in its last minute still
            // fall outside the inclusive BETWEEN. A DateTo that already has a time is pushed
            // towards the next day.
            filter.DateTo = filter.DateTo.AddMinutes(1439); //dorzucam 23,59 do daty koncowej żeby obejmować zmiany całego dnia 

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    return c.Query<HistorySimple>(Query, new
                    {
                        dateFrom = filter.DateFrom,
                        dateTo = filter.DateTo
                    }).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(GetAllPositionsSimpleView), $@"Pobieranie wszystkich zgrupowanych pozycji dla tabeli ksztaltowanie_ceny_historia po datach = {filter.DateFrom} - {filter.DateTo}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Reverts only the listed articles of one batch; an empty list returns before any number
        /// is taken. For example, a row with old 50 and new 60 is copied as old 60 and new 50.
        /// </summary>
        public void RevertChanges(IEnumerable<int> articlesIDs, int userID, string oldChangeID)
        {
            if (articlesIDs.Any() == false) { return; }

            // Only rows of the given batch whose article is in the list are copied, with old and
            // new value swapped, under a fresh reverting change id, stamped with the current time and user.
            string Query = @"INSERT INTO ksztaltowanie_ceny_historia (date_time ,index, prefix, name, 
                                new_value, old_value, user_id, change_id, article_id ) 
                                SELECT :currentDate, index, prefix, name, old_value, 
                                new_value, :userID, :newChange, article_id
                                FROM ksztaltowanie_ceny_historia 
                                WHERE change_id = :oldChangeID AND article_id IN :articlesIDs ; ";

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    // One RevertHistory id is used for every copied row; if no row matches, the id
                    // is still used up and nothing is inserted.
                    string changeId = GenerateNumber(MotoDB.KsztaltowanieCeny.Models.DocumentType.RevertHistory);

                    // DateTime.Now is the application server's clock, unlike the NOW() in
                    // SavePricesToHistory, which is the database's.
                    c.Execute(Query,
                        new
                        {
                            currentDate = DateTime.Now,
                            userID = userID,
                            newChange = changeId,
                            oldChangeID = oldChangeID,
                            articlesIDs
                        });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(RevertChanges), $@"Cofanie zmian w tabeli ksztaltowanie_ceny_historia, user: {userID}, changeid: {oldChangeID}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Reverts whole batches: every row of every listed change is copied, with old and new
        /// values swapped, into one new RevertHistory change. Reverting two batches therefore gives
        /// a single reverting batch.
        /// </summary>
        public void RevertChanges(IEnumerable<string> changeIDs, int userID)
        {
            if (changeIDs.Any() == false) { return; }

            // Listing a reverting change id swaps its values again, which restores the original
            // direction of the prices.
            string Query = @"INSERT INTO ksztaltowanie_ceny_historia (date_time, index, prefix, name, 
                                new_value, old_value, user_id, change_id, article_id ) 
                                SELECT :currentDate, index, prefix, name, old_value,
                                new_value, :userID, :newChange, article_id
                                FROM ksztaltowanie_ceny_historia 
                                WHERE change_id IN :changeIDs ;";


            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    string changeId = GenerateNumber(MotoDB.KsztaltowanieCeny.Models.DocumentType.RevertHistory);

                    c.Execute(Query,
                        new
                        {
                            currentDate = DateTime.Now,
                            userID = userID,
                            newChange = changeId,
                            changeIDs = changeIDs
                        });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(RevertChanges), $@"Cofanie zmian w tabeli ksztaltowanie_ceny_historia, user: {userID}, changeID = {changeIDs.InClause()}", ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// The decimal comparison is exact: 1.00 counts as 1, while 0.999 or 1.001 selects the
        /// price-modifier type.
        /// </summary>
        DocumentType DefineDocumentType(FiltersDTO filtersDTO)
        {
            if (filtersDTO.PriceModifier != 1)
            {
                return DocumentType.HistoryPriceModifier;
            }
            else
            {
                return DocumentType.History;
            }

        }

        /// <summary>
        /// Numbers come from the id sequence of the history table, so each call gets its own
        /// number, even when two batches are saved at the same time.
        /// </summary>
        private string GenerateNumber(DocumentType docType, decimal? priceModifier = null)
        {
            // nextval is not rolled back with any transaction, so failed writes leave gaps in the
            // numbers.
            var Query = @"SELECT nextval('ksztaltowanie_ceny_historia_id_seq')::int";

            try
            {
                using (var c = (PgSqlConnection)new SVDBManager().GetConnectionPostG())
                {
                    int? lastId = c.QueryFirstOrDefault<int?>(Query);

                    switch (docType)
                    {
                        case DocumentType.History:
                            return new DocumentNameGenerator().GenerateHistoryDocumentHeader(lastId ?? 1);
                        case DocumentType.RevertHistory:
                            return new DocumentNameGenerator().GenerateHistoryDocumentHeader_revertChanges(lastId ?? 1);
                        case DocumentType.HistoryPriceModifier:
                            // priceModifier must be set for this type; a null makes the cast
                            // throw, and the catch below wraps that like any other failure. In
                            // this class only SavePricesToHistory passes it.
                            return new DocumentNameGenerator().GenerateHistoryDocumentHeader_PriceModifier(lastId ?? 1, (decimal)priceModifier);
                        default:
                            // Because this throw happens inside the try block, an unknown type
                            // also ends as a DbOperationException after being logged.
                            throw new ArgumentException("Nie rozpoznano typu dokumentu");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad(nameof(GenerateNumber), $"Generowanie nowego numeru dla dokumentu historii", ex);
                throw new DbOperationException(ex.Message);
            }
        }
    }
}
