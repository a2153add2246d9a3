/*
 * Handles the database side of partial inventory documents: removing the plus (dokument_sp) and
 * minus (dokument_mag) documents generated for a location, and listing open ones for a branch.
 * Removal runs on a connection the caller supplies, in a fixed order. Linked documents are read
 * from remanent_cz_dokumenty_powiazanie, reserved quantities of the minus document go back to
 * stock, the positions of both documents are deleted, and then the documents themselves. The
 * listing opens its own connection and returns an empty list on any error after logging it.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Models.Inventory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    /// <summary>
    /// DB related with  <see cref="PartialInventoryDocumentmanager"/> work
    /// </summary>
    internal class PartialInventoryDocumentmanagerSource
    {
        /// <summary>
        /// Znacznik dokumentu generowanego podczas remantu cz.  
        /// </summary>
        const int markerPartialInventory = 16384;


        #region remove

        /// <summary>
        /// Usuwanie dokumentów wygenerowanych dla lokalizacji
        /// </summary>
        /// <param name="localisationId"></param>
        /// <param name="conn"></param>
        public void RemoveGeneratedDocumentsByLocalisationId(int localisationId, IDbConnection conn)
        {
            var docs = GetDocumentsLinkedWithLocalisation(localisationId, conn);
            // A location without linked documents leaves every table untouched.
            if (!docs.Any())
                return;

            // Must run before RemovePositions, because it reads the minus document's positions
            // that are deleted next.
            ReleasePositions(docs, conn);
            RemovePositions(docs, conn);

            // FirstOrDefault yields a default pair (null key, 0) when no plus document is linked;
            // the remove methods test for that and then do nothing.
            var doc = docs.FirstOrDefault(f => f.Key == "P");
            RemovePlusDocument(doc, conn);

            doc = docs.FirstOrDefault(f => f.Key == "M");
            RemoveMinusDocument(doc, conn);
        }

        /// <summary>
        /// Zwolnienie pozycji w relacji do zdefiniowanych dokumentów 
        /// </summary>
        /// <param name="docs"></param>
        /// <param name="conn"></param>
        private void ReleasePositions(IDictionary<string, int> docs, IDbConnection conn)
        {
            const string queryArticles = @"select art_id as ArtId, ilosc, nr_magazynu_poz as MagId FROM pozycja WHERE dokmag_id = :minusDoc";
            // Moves the quantity from reserved back to total stock, but only when enough is
            // reserved. Example: total 10 and reserved 3 with Ilosc 2 become 12 and 1, while Ilosc
            // 5 leaves them at 10 and 3.
            const string queryRelease = @"update magazyn set 
	                                    stan_calkowity = case when stan_rezerwacji >= :Ilosc then stan_calkowity + :Ilosc else stan_calkowity end, 
                                        stan_rezerwacji = case when stan_rezerwacji >= :Ilosc then stan_rezerwacji - :Ilosc else stan_rezerwacji end
                                        where art_id = :ArtId
                                        and nr_magazynu = :MagId";

            // Without a minus document, minusDoc stays 0 and the query runs with that value.
            docs.TryGetValue("M", out var minusDoc);
            var articles = conn.Query<ArticlesOnMinR>(queryArticles, new { minusDoc }).ToList();
            if (articles == null)
                return;

            foreach (var a in articles)
            {
                // One update per position, so an article on several positions is released once for
                // each of them.
                conn.Execute(queryRelease, new { a.Ilosc, a.ArtId, a.MagId });
            }
        }

        /// <summary>
        /// Usunąć pozycje w relacji do zdefiniowanych dokumentów 
        /// </summary>
        /// <param name="docs"></param>
        /// <param name="conn"></param>
        private void RemovePositions(IDictionary<string, int> docs, IDbConnection conn)
        {
            // Positions of both documents are deleted in one statement and before the documents,
            // so no position is left referring to a removed document. A missing kind keeps its id
            // at 0, as in ReleasePositions.
            const string queryPosition = @"DELETE FROM pozycja WHERE dokmag_id = :minusDoc OR doksp_id = :plusDoc";

            docs.TryGetValue("P", out var plusDoc);
            docs.TryGetValue("M", out var minusDoc);
            conn.Execute(queryPosition, new { minusDoc, plusDoc });
        }

        /// <summary>
        /// Usuwanie dokumentu minusowego - Rozchodu zewnetrznego 
        /// </summary>
        /// <param name="kp"></param>
        /// <param name="conn"></param>
        private void RemoveMinusDocument(KeyValuePair<string, int> kp, IDbConnection conn)
        {
            // A found pair has a non-null key and never equals the default, so this returns only
            // when nothing was found.
            if (kp.Equals(default(KeyValuePair<string, int>)))
                return;

            const string query = @"DELETE FROM dokument_mag WHERE dokmag_id = :minusDoc";

            conn.Execute(query, new
            {
                minusDoc = kp.Value
            });
        }

        /// <summary>
        /// Usuwanie dokumentu plusowego - Przyjęcia zewnetrznego
        /// </summary>
        /// <param name="kp"></param>
        /// <param name="conn"></param>
        private void RemovePlusDocument(KeyValuePair<string, int> kp, IDbConnection conn)
        {
            if (kp.Equals(default(KeyValuePair<string, int>)))
                return;

            const string query = @"DELETE FROM dokument_sp WHERE doksp_id = :plusDoc";

            conn.Execute(query, new
            {
                plusDoc = kp.Value
            });
        }

        #endregion



        /// <summary>
        /// Pobieranie informacji o powiązanych dokumentach z lokalizacją
        /// </summary>
        /// <param name="localisationID"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private IDictionary<string, int> GetDocumentsLinkedWithLocalisation(int localisationID, IDbConnection conn)
        {
            const string query = "SELECT rodzaj_dokumentu AS Key, dokument_id AS Value FROM remanent_cz_dokumenty_powiazanie WHERE lokalizacja_id = :localisationID";

            // rodzaj_dokumentu becomes the key ('P' for plus, 'M' for minus, as read above). Two
            // links of the same kind for one location make ToDictionary throw.
            return conn
                .Query<KeyValuePair<string, int>>(query, new
                {
                    localisationID
                })
                .ToDictionary(k => k.Key, v => v.Value);
        }
       

        /// <summary>
        /// Pobranie niezamknietych dokumentow remanentu cz.
        /// </summary>
        /// <param name="branchId"></param>
        /// <returns></returns>
        public List<UnclosedPartialInventoryDocuments> GetUnclosedDocuments(int branchId)
        {
            // Selects open (status 'Z') documents of the branch that carry the partial inventory
            // marker, from both document tables. UNION drops rows that match in both id and
            // number.
            const string query = @"SELECT doksp_id AS DocumentId
                             , numer AS DocumentName 
                             FROM dokument_sp WHERE rodzaj = 'N' AND status = 'Z' AND filia_id = :branchId AND znacznik = :marker 
                             UNION 
                             SELECT dokmag_id AS DocumentId
                             , numer AS DocumentName 
                             FROM dokument_mag WHERE rodzaj = 'Y' AND status = 'Z' AND filia_id = :branchId AND znacznik_mag = :marker";
            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    var q = conn.Query<UnclosedPartialInventoryDocuments>(query, new
                    {
                        branchId,
                        marker = markerPartialInventory
                    });
                    return q.ToList();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and turned into an empty list, so callers cannot tell a
                // failure from a branch with no open documents.
                new SVLog().ZapiszBlad("GetUnclosedDocuments", "Pobieranie niezamknietych dokumentow z bazy", e);
                return new List<UnclosedPartialInventoryDocuments>();
            }
        }

    }

    

    
    /// <summary>
    /// Holds the rows of queryArticles in ReleasePositions. Dapper matches the column ilosc to
    /// Ilosc ignoring case, and ArtId and MagId to their aliases.
    /// </summary>
    internal class ArticlesOnMinR
    {
        public decimal Ilosc { get; set; } 
        public int ArtId { get; set; }
        public int MagId { get; set; }
    }
}
