/*
 * Recalculates, sets and restores the basic selling price (podstawowa_cena_zbytu) of articles in
 * PostgreSQL through Dapper, each write running in a transaction on its own connection.
 * SaveNewPrices derives new prices in bulk from the discount settings linked to each article
 * through grupa_artykul. ChangePrice writes prices given by the caller, keyed by prefix and index.
 * The two ReverPriceChange overloads read old values from ksztaltowanie_ceny_historia through
 * GetArticelIDsNeedeToBeChange and write them back by art_id. Every database failure is logged
 * through _log and rethrown as DbOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Exceptions;
using SelroTro.MotoDB.KsztaltowanieCeny.Services.Extensions;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services
{
    public class PriceChangeSource
    {
        private readonly SVLog _log;
        
        public PriceChangeSource()
        {
            _log = new SVLog();
        }

        /// <summary>
        /// Rewrites the prices of the articles chosen by the filter, in batches of art_id ranges.
        /// The article WHERE clause comes from filter.CreateWhereArticleStatement, which also
        /// yields the parameter set. priceModifier is not added in this method, so it has to arrive
        /// in that set. The fixed conditions after the clause keep only articles with a
        /// grupa_artykul row and aktualizacja_ceny_detal = 'T'. The outer WHERE writes only rows
        /// whose computed price differs from the stored one.
        /// </summary>
        public void SaveNewPrices(FiltersDTO filter)
        {
            // The CASE takes the first source that applies, in this order: a price interval row
            // for the article's group, subgroup and rotation whose PriceFrom to PriceTO range
            // holds the base price, then the rotation, then the subgroup, then the discount group.
            // A zero at any level keeps the current price and stops the search, and so does a zero
            // cena_bazowa. Otherwise the price is (value + 100) × cena_bazowa / 100 ×
            // priceModifier, rounded to 2 places. For example, value 20, base 50 and modifier 1
            // give 120 × 50 / 100 = 60.00.
            string updatePrice = @" 	
            UPDATE mbiz.artykul
	        SET podstawowa_cena_zbytu = subq.newValue
	        FROM (SELECT a.art_id AS id, CASE 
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
                        END AS newValue 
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
                   " + filter.CreateWhereArticleStatement(out var param) + @" 
       	                 AND ag.article_id IS NOT NULL
                         AND aktualizacja_ceny_detal = 'T'
                         AND a.art_id BETWEEN :from AND :to ) AS subq
            WHERE subq.id = artykul.art_id AND subq.newValue <> artykul.podstawowa_cena_zbytu ";

            // Declared outside the try so the catch can roll back whatever the loop had started.
            PgSqlTransaction transaction = null;

            // The batch bound is the highest art_id (GetArticlesNumber returns max(art_id)), so
            // the passes reach every article even when the ids have gaps.
            int artNumber = new ArticleSource().GetArticlesNumber();
            const int ofset = 10_000;

            
            try
            {
                using (var connection = new SVDBManager().GetConnectionPostG())
                {
                    transaction = connection.BeginTransaction();
                    // Each pass covers art_id from i to i + 10000 inclusive, so an id on a
                    // boundary is updated twice. With a highest id of 25000 the passes are 0-10000,
                    // 10000-20000 and 20000-30000.
                    for (int i = 0; i < artNumber; i += ofset)
                    {
                        param.Add("from", i);
                        param.Add("to", i + ofset);
                        connection.Execute(updatePrice, param);
                    }
                    // Commit runs only after every range has gone through; a failure in any pass
                    // jumps to the catch instead.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the transaction still reports a connection, so
                // it is skipped when BeginTransaction never ran.
                if (transaction?.Connection != null) transaction.Rollback();
                _log.ZapiszBlad("SaveNewPrices", "Zapis nowych cen", ex);
                // Only the message goes into DbOperationException; the full original exception is
                // kept only in the log entry.
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Writes each DTO's podstawowa_cena_zbytu to the article that matches both its prefiks and
        /// indeks. A pair that matches no row changes nothing and raises no error. An empty array
        /// opens a connection and commits nothing.
        /// </summary>
        public void ChangePrice(GenerowanieCenyDTO[] p)
        {
            string updatePrice = @"UPDATE artykul SET podstawowa_cena_zbytu = :newValue 
                                WHERE prefiks = :prefix AND indeks = :index";

            PgSqlTransaction transaction = null;
            // index, prefix and el live outside the loop so the catch can log the article that was
            // being written when the failure happened.
            string index = string.Empty;
            string prefix = string.Empty;
            decimal el = 0;

            try
            {
                using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
                {
                    transaction = connection.BeginTransaction();
                    foreach (var article in p)
                    {
                        index = article.indeks;
                        prefix = article.prefiks;
                        el = article.podstawowa_cena_zbytu;
                        connection.Execute(updatePrice, new { newValue = el, prefix, index });
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (transaction?.Connection != null) transaction.Rollback();
                _log.ZapiszBlad("ChangePrice", $@"Zmiana pozycji {"podstawowa_cena_zbytu"} w tabeli {"artykul"}, 
                                                        index = {index}, prefix = {prefix}, wartosc = {el} ",
                    ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Keys of changes are article ids and values are change ids. The distinct change ids
        /// select history rows, and only rows whose article_id is also a key are restored, so other
        /// articles touched by the same change keep their current price. An empty lookup throws
        /// ArgumentNullException before any connection opens, and that exception is not wrapped in
        /// DbOperationException.
        /// </summary>
        public void ReverPriceChange(IDictionary<int, string> changes)
        {
            PgSqlTransaction transaction = null;
            int eltoReset = 0;
            string updatePrice = @"UPDATE artykul SET podstawowa_cena_zbytu = :newValue 
                                WHERE art_id = :artID";

            List<HistoriaDTO> elementsToChange =
                GetArticelIDsNeedeToBeChange(changes.Values.Distinct());

            if (elementsToChange is null || !elementsToChange.Any())
            {
                _log.ZapiszBlad("ReverPriceChange", "Zmiana ceny w tabeli artykul",
                    new ArgumentNullException("Nie znaleziono artykulow ktorym nalezy przywrocic poprzednie ceny"));
                throw new ArgumentNullException("Nie znaleziono artykulow ktorym nalezy przywrocic poprzednie ceny");
            }

            try
            {
                using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
                {
                    transaction = connection.BeginTransaction();
                    foreach (HistoriaDTO el in elementsToChange)
                    {
                        if (changes.Any(a => a.Key == el.article_id))
                        {
                            connection.Execute(updatePrice, new { newValue = el.old_value, artID = el.article_id },
                                transaction);
                        }

                        // Counts every history row, restored or skipped, so
                        // elementsToChange[eltoReset] in the catch points at the row being
                        // processed when Execute failed.
                        ++eltoReset;
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (transaction?.Connection != null) transaction.Rollback();
                _log.ZapiszBlad("ReverPriceChange", $"Zmiana ceny w tabeli artykul, artykul = {elementsToChange[eltoReset].article_id}, prefiks = {elementsToChange[eltoReset].prefix}, indeks = {elementsToChange[eltoReset].index}",
                    ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Restores every article recorded under the given change ids, with no filter by article.
        /// When one article has several history rows, each is written in turn and the last one
        /// returned wins. The query has no ORDER BY, so that order is left to the database.
        /// </summary>
        public void ReverPriceChange(IEnumerable<string> changesIDs)
        {   
            string updatePrice = @"UPDATE artykul SET podstawowa_cena_zbytu = :newValue 
                                WHERE art_id = :artID";
            PgSqlTransaction transaction = null;
            int eltoReset = 0;

            List<HistoriaDTO> elementsToChange = GetArticelIDsNeedeToBeChange(changesIDs);

            if (elementsToChange is null || !elementsToChange.Any())
            {
                _log.ZapiszBlad("ReverPriceChange", $"Zmiana ceny w tabeli artykul, po {"change_id"} = {changesIDs.InClause()} ",
                    new ArgumentNullException("Nie znaleziono artykulow ktorym nalezy przywrocic poprzednie ceny"));
                throw new ArgumentNullException("Nie znaleziono artykulow ktorym nalezy przywrocic poprzednie ceny");
            }

            try
            {
                using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
                {
                    transaction = connection.BeginTransaction();
                    foreach (HistoriaDTO el in elementsToChange)
                    {
                        connection.Execute(updatePrice,new{newValue = el.old_value, artID= el.article_id},transaction);
                        ++eltoReset;
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (transaction?.Connection != null) transaction.Rollback();
                _log.ZapiszBlad("ReverPriceChange", $"Zmiana ceny w tabeli artykul, artykul = {elementsToChange[eltoReset].article_id}, prefiks = {elementsToChange[eltoReset].prefix}, indeks = {elementsToChange[eltoReset].index}",
                    ex);
                throw new DbOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns article_id, old_value, date_time, prefix and index of every history row whose
        /// change_id is in the list. An empty list returns an empty result without querying, which
        /// also keeps an empty IN list out of the SQL. The callers turn that empty result into
        /// ArgumentNullException.
        /// </summary>
        private List<HistoriaDTO> GetArticelIDsNeedeToBeChange(IEnumerable<string> changesIDs)
        {
            if (!changesIDs.Any())
                return new List<HistoriaDTO>();

            string idsChange = @"SELECT article_id, old_value, date_time, prefix, index  
                              FROM ksztaltowanie_ceny_historia WHERE change_id IN :changesIDs";

            try
            {
                using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
                {
                    return connection.Query<HistoriaDTO>(idsChange, new { changesIDs }).ToList();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetArticelIDsNeedeToBeChange", $@"Pobieranie danych z tabeli {"ksztaltowanie_ceny_historia"}, 
                                                        po {"change_id"} = {changesIDs.InClause()} ",
                    ex);
                throw new DbOperationException(ex.Message);
            }
        }

    }
}
