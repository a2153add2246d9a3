using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Dto.Magazyn;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    public class PartialInventoryDocumentSource
    {

        public void Create(PartialInventoryDocument p)
        {
            const string query = @"INSERT INTO remanent_cz_dokumenty_powiazanie (lokalizacja_id, dokument_id, rodzaj_dokumentu)
                                VALUES (:localisationId, :documentId, :documentType)";
            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    conn.Execute(query, new
                    {
                        localisationId = p.LocalisationId,
                        documentId = p.DocumentId,
                        documentType = p.DocumentType
                    });
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("Create", "Zapisywanie danych do tabeli pomocniczej remanent_cz_dokumenty_powiazanie", ex);
                // The original exception is logged and then replaced, so callers see only this
                // generic message.
                throw new Exception("Nie udało sięzapisać danych");
            }
        }

        #region remove
        internal void RemoveDocumentsLinkedWithLocalisation(int localisationId, IDbConnection conn)
        {
            const string query = @"DELETE FROM remanent_cz_dokumenty_powiazanie WHERE lokalizacja_id = :localisationId";

            conn.Execute(query, new
            {
                localisationId
            });
        }

        internal void RemovePartialInventoryDocumentHandler(int docId)
        {
            const string query = @"DELETE FROM remanent_cz_dokumenty_powiazanie WHERE dokument_id = :docId";
            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    conn.Execute(query, new
                    {
                        docId
                    });
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("RemovePartialInventoryDocumentHandler", "Usuwanie danych z tabeli pomocniczej remanent_cz_dokumenty_powiazanie", ex);
                throw new Exception("Nie powiodło się usuwanie danych, więcej informacji znajduje się w logu");
            }
        }
        #endregion
        public void UpdateWarehouseLocalisationQuantity(GenerateDocumentType docType, int documentId)
        {
            // For plus documents the '-' is swapped for '+' by GetPlusOrInsertArticlesPositions;
            // this is the only '-' in the text, so the replace turns this one subtraction into an
            // addition.
            const string query = @"UPDATE mag_lokalizacja
                               SET stan_calkowity = (stan_calkowity - :qty)	
                               WHERE lokalizacja_id = :locId AND art_id = :artId";
            string commandText = query;

            LocalisationQtyDTO[] struc;
            switch (docType)
            {
                case GenerateDocumentType.MinusZewnetrzny:
                    // The positions are fetched before the transaction and on separate
                    // connections, so they may not reflect changes made by another writer in the
                    // meantime.
                    struc = GetLocalisationWarehouseData_dokument_mag(documentId);
                    break;
                case GenerateDocumentType.PlusZewnetrzny:
                    // Side effects: rows for articles missing from the location are inserted,
                    // committed separately, and commandText is switched to addition.
                    struc = GetPlusOrInsertArticlesPositions(documentId, ref commandText);
                    break;
                default:
                    throw new ArgumentException("Nie rozpoznano typu dokumentu");
            }


            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    var transaction = conn.BeginTransaction();
                    try
                    {
                        // A row whose location or article has no match updates nothing and raises
                        // no error.
                        foreach (var position in struc)
                        {
                            conn.Execute(commandText, new
                            {
                                qty = position.Qty,
                                locId = position.LocalisationId,
                                artId = position.ArticleId
                            }, transaction);
                        }
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        // "throw ex" resets the stack trace, and the outer catch wraps the
                        // exception again anyway.
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("UpdateWarehouseLocalisationQuantity", "Update ilosci w tabeli mag_lokalizacja", ex);
                throw new Exception("Nie udało się zaktualizować danych w tabeli mag_lokalizacja");
            }

        }


        /// <summary>
        /// NIE REFACTOR 
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="commandText"></param>
        /// <returns></returns>

        private LocalisationQtyDTO[] GetPlusOrInsertArticlesPositions(int documentId, ref string commandText)
        {
            var articles = GetNumberOfArticlesDictionary(documentId);
            var positions = GetLocalisationWarehouseData_dokument_sp(documentId);

            // Missing articles are inserted when the count of distinct articles of the positions
            // differs from the number of distinct articles, also when no article of the document
            // is in the location yet.
            if (positions.Select(p => p.ArticleId).Distinct().Count() != articles.Count)
            {
                // Articles on the document that have no returned position.
                var notInLocalisation = articles.Where(w => !positions.Any(a => a.ArticleId == w.Key)); //select not in, in cs
                InsertArticleIntoLocalisation(documentId, notInLocalisation);
            }
            // Only articles already in the location are returned here, so the inserted ones are not
            // added a second time.
            commandText = commandText.Replace('-', '+');
            return positions;
        }


        /// <summary>
        /// Dodanie nowego artykulu - 
        /// Dodanie artykoulu w przypadku plusowej pozycji, która jeszcze nie istnieje w bazie
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="notInLocalisation"></param>
        private void InsertArticleIntoLocalisation(int documentId, IEnumerable<KeyValuePair<int, decimal>> notInLocalisation)
        {
            // mag_id is the article's stock row in the location's warehouse. The location
            // subquery must return a single row, otherwise PostgreSQL raises an error.
            const string query = @"INSERT INTO mbiz.mag_lokalizacja
                               (lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna)
                               VALUES((SELECT lokalizacja_id FROM remanent_cz_dokumenty_powiazanie WHERE dokument_id = :documentId),
                               (SELECT m.mag_id FROM magazyn m JOIN s_lokalizacja l ON l.nr_magazynu = m.nr_magazynu JOIN remanent_cz_dokumenty_powiazanie r ON r.lokalizacja_id = l.lokalizacja_id WHERE r.dokument_id = :documentId2 AND m.art_id = :articleId),
                               :articleId, :qty, 'N'::bpchar);";

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                var transaction = conn.BeginTransaction();
                try
                {
                    foreach (var item in notInLocalisation)
                    {
                        conn.Execute(query, new
                        {
                            documentId,
                            documentId2 = documentId,
                            articleId = item.Key,
                            qty = item.Value
                        }, transaction);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // No explicit rollback here; disposing the connection ends the uncommitted
                    // transaction.
                    new SVLog().ZapiszBlad("InsertArticleIntoLocalisation", "Dodanie nowych art do tabeli mag_lokalizacja", ex);
                    throw new Exception("Nie powiodło się dodanie nowej pozycji dla lokalizacji");
                }
            }
        }

        /// <summary>
        /// Pobieranie liczby unikatowych artykułów pozycji dokumentu PZ
        /// </summary>
        /// <param name="documentId"></param>
        /// <returns></returns>
        private Dictionary<int, decimal> GetNumberOfArticlesDictionary(int documentId)
        {
            // An article on more than one position of the document gets the sum of their
            // quantities.
            const string query = @"SELECT art_id as Key, ilosc as Value FROM pozycja WHERE doksp_id = :docId;";

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                return conn
                    .Query<KeyValuePair<int, decimal>>(query, new { docId = documentId })
                    .GroupBy(k => k.Key)
                    .ToDictionary(k => k.Key, v => v.Sum(s => s.Value));
            }
        }

        /// <summary>
        /// Pobranie pozycji dokumentu doksp_id
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        private LocalisationQtyDTO[] GetLocalisationWarehouseData_dokument_sp(int docId)
        {
            // The dokument_mag join contributes no columns. Only articles already in the linked
            // location are returned.
            const string query = @"SELECT poz.art_id as ArticleId, poz.ilosc as Qty, rem.lokalizacja_id as LocalisationId
                              FROM pozycja poz
                              LEFT JOIN dokument_mag dmag ON dmag.dokmag_id = poz.dokmag_id
                              LEFT JOIN remanent_cz_dokumenty_powiazanie rem ON rem.dokument_id = poz.doksp_id
                              JOIN mag_lokalizacja ml ON ml.lokalizacja_id = rem.lokalizacja_id AND ml.art_id = poz.art_id
                              WHERE poz.doksp_id = :docId;";
            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    return conn
                        .Query<LocalisationQtyDTO>(query, new { docId })
                        .ToArray();
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("GetLocalisationWarehouseData_dokument_sp", "Pobieranie danych aby zrobić update ilosci w tabeli mag_lokalizacja", ex);
                throw new Exception("Nie udało się pobrac danych z lokalizacji");
            }
        }

        /// <summary>
        /// Pobieranie danych do update - tabela mag_lokalizacja - pole stan_calkowity
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        private LocalisationQtyDTO[] GetLocalisationWarehouseData_dokument_mag(int docId)
        {
            // The WHERE on dmag turns the left joins into inner ones. GROUP BY gives one row per
            // position of the document, so two equal lines for the same article both count.
            const string query = @"SELECT poz.ilosc as Qty, mlok.lokalizacja_id as LocalisationId, poz.art_id as ArticleId
		                    FROM mag_lokalizacja mlok 
		                    LEFT JOIN remanent_cz_dokumenty_powiazanie rem ON rem.lokalizacja_id = mlok.lokalizacja_id
		                    LEFT JOIN dokument_mag dmag ON dmag.dokmag_id = rem.dokument_id
		                    LEFT JOIN pozycja poz ON poz.dokmag_id = rem.dokument_id
		                    WHERE dmag.dokmag_id = :docId
                            GROUP BY poz.poz_id, poz.ilosc, mlok.lokalizacja_id, poz.art_id";

            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    return conn
                        .Query<LocalisationQtyDTO>(query, new { docId })
                        .ToArray();
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("GetLocalisationWarehouseData_dokument_mag", "Pobieranie danych aby zrobić update ilosci w tabeli mag_lokalizacja", ex);
                throw new Exception("Nie udało się pobrac danych z lokalizacji");
            }
        }
    }

    public class PartialInventoryDocument
    {
        /// <summary>
        /// Tworzony kolejny klucz obcy zrodlowej tabeli remanent_cz_dokumenty_powiazanie
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Klucz obcy lokalizacji remanentu cz.  - remanent_cz_lokalizacja
        /// </summary>
        public int LocalisationId { get; set; }

        /// <summary>
        /// Identyfikator dokuemntu wewnętrznego (znajduje się w tabelach Spedycji(dokument_sp) bądź Magazynu(dokument_mag)
        /// </summary>
        public int DocumentId { get; set; }

        /// <summary>
        /// Rodzaj dokumentu.   
        /// </summary>
        public string DocumentType { get; set; }

        /// <summary>
        /// This is a public field, not a property, and it shares the table's name.
        /// </summary>
        public string remanent_cz_dokumenty_powiazanie;

        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// Qty is decimal so fractional quantities survive the arithmetic on stan_calkowity.
    /// </summary>
    public struct LocalisationQtyDTO
    {
        public int LocalisationId { get; set; }
        public int ArticleId { get; set; }
        public decimal Qty { get; set; }

    }
}
