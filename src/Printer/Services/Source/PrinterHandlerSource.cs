/*
 * Queues labels for later printing in a PostgreSQL table, reads that queue back, and loads the
 * article and barcode data a label needs, using Dapper queries. Each method opens its own
 * connection from SVDBManager and disposes it before returning, so calls share no state. Errors
 * are logged through SVLog; only the article lookup rethrows, while the other methods return an
 * empty list or just stop. Rows are added per article with the user's id, and later deleted by
 * matching article id and quantity.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.Printer.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Printer.Services.Source
{
    public sealed class PrinterHandlerSource
    {
        private const string printTable = "drukowanie_etykiet";

        public List<PrintLabelView> GetAllLabelsForPrint()
        {

            List<PrintLabelView> list = new List<PrintLabelView>();

            // LEFT JOINs keep queue rows whose article or user is missing; their prefix or user
            // name then comes back null.
            string query = @"SELECT p.*, a.prefiks_indeks, u.nazwisko_imie FROM drukowanie_etykiet p 
                            LEFT JOIN artykul a on a.art_id = p.art_id 
                            LEFT JOIN uzytkownik u on u.uzyt_id = p.uzyt_id";

            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    // Dynamic rows are mapped by column name, and the cast of ilosc to int throws
                    // on a null quantity, which the catch below turns into an empty result.
                    list = conn.Query(query).Select(s => new PrintLabelView()
                    {
                        ArticleId = s.art_id,
                        PrefixIndex = s.prefiks_indeks,
                        Quantity = (int)s.ilosc,
                        User = s.nazwisko_imie

                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // After logging, the empty list created above is returned, so a caller cannot tell
                // a failed read from an empty queue.
                new SVLog().ZapiszBlad(nameof(GetAllLabelsForPrint), "Wczytywanie kodow kreskowych do wydruku", ex);
            }
            return list;
        }

        public PrintArticleDAO GetArticleDetails(int artId)
        {
            // The gross price is the base selling price with the VAT percentage added, rounded to
            // two decimals; with no matching VAT rate the whole expression is null.
            string query = @"SELECT a.prefiks, a.indeks, a.nazwa, 
                            a.cena_detal_mp_pln, 
                            ROUND(CAST(a.podstawowa_cena_zbytu * (1 + (s.procent_vat / 100)) as numeric), 2) as cena 
                            , j.oznaczenie, w.symbol
                            FROM artykul a
                            LEFT JOIN s_waluta w ON w.nr_waluty = a.nr_waluty_bazowej
                            LEFT JOIN s_jednostka_miary j ON j.nr_jednostki_miary = a.nr_jednostki_miary
                            LEFT JOIN s_stawka_vat s ON s.nr_stawki_vat = a.nr_stawki_vat
                            WHERE a.art_id = :artId; ";

            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    // SingleOrDefault yields null when no article matches, which then makes the
                    // PriceText check throw; more than one matching row also throws.
                    var article = conn.Query(query, new { artId })
                        .Select(s => new PrintArticleDAO(s.prefiks, s.indeks,
                            s.nazwa, Convert.ToString(s.cena), s.symbol, s.oznaczenie))
                        .SingleOrDefault();

                    // A two-character price text gets ",00" appended, so "12" becomes "12,00";
                    // other lengths are left as converted.
                    if (article.PriceText.Length == 2)
                    {
                        article.SetPrice(article.PriceText + ",00");
                    }
                    return article;
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(GetArticleDetails), "Ładowanie danych dla artykulu / drukowanie", ex);
                // The caught exception is only logged, and the new exception carries a fixed
                // message with no inner exception.
                throw new Exception("Nie udało się wczytac danych artykulu z bazy. Proszę sprawdzić logi.");
            }
        }

        /// <summary>
        /// Retrieves barcodes from the database for the given article IDs.
        /// </summary>
        /// <param name="artIds">An array of article IDs to retrieve barcodes for.</param>
        /// <returns>A list of <see cref="BarcodeResult"/> containing barcodes and their associated article IDs.</returns>
        public List<BarcodeResult> GetBarcodesFromDB(int[] artIds)
        {
            List<BarcodeResult> barcodes = new List<BarcodeResult>();

            // An empty array returns at once without opening a connection, and a null array throws
            // here, outside the try.
            if ( !artIds.Any() ) { return barcodes; } 

            // All requested ids are fetched in one query, so an article can appear once per
            // barcode it has.
            string query = "SELECT art_id, kod_kreskowy, typ FROM artykul_kodkreskowy WHERE art_id IN :artIds ;";

            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    barcodes = conn.Query(query, new { artIds })
                        .Select(s => new BarcodeResult(s.art_id, s.kod_kreskowy, s.typ)).ToList();
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(GetBarcodesFromDB), "Wczytywanie kodow kreskowych", ex);
            }

            return barcodes;
        }

        public void RemovePrintedLabels(PrintLabel pl)
        {
            // Rows are matched only by article and quantity, not by user, so every queued row with
            // that pair is deleted.
            string query = "DELETE FROM drukowanie_etykiet WHERE art_id = :artId AND ilosc = :quantity";

            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    // Each article runs its own statement; if one fails, earlier deletes remain,
                    // later ones are skipped, and the error is only logged.
                    foreach (PrintLabel.PrintedArticle art in pl.Articles)
                    {
                        conn.Execute(query, new { artId = art.ArticleId, quantity = art.Quantity });
                    }
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(RemovePrintedLabels), "Usuwanie kodów kreskowych", ex);
            }
        }

        public void SaveLabelForFuturePrint(PrintLabel pl)
        {
            string query = "INSERT INTO drukowanie_etykiet (uzyt_id, art_id, ilosc) VALUES (:userId, :articleId, :quantity)";

            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {

                    foreach (PrintLabel.PrintedArticle art in pl.Articles)
                    {
                        // Every inserted row takes the same user id from the label, and a failure
                        // part way leaves earlier rows inserted.
                        conn.Execute(query, new { userId = pl.Userid, articleId = art.ArticleId, quantity = art.Quantity });
                    }
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(SaveLabelForFuturePrint), "Zapisywanie kodów kreskowych", ex);
            }
        }
    }
}
