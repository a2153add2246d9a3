/*
 * Reads and writes rows of the historia_zgloszenia_dostawy_online table in PostgreSQL through
 * Dapper, plus one lookup of stock document positions. Each method opens and disposes its own
 * connection from SVDBManager, so no connection or transaction is shared between calls. Writes run
 * in a transaction that is committed on success or rolled back on any exception, which is rethrown
 * as IncorectInsertHistoryException with the document number. Most methods use only the first
 * ItemsToSaves entry as the position key, and the loaders fill ItemsToSaves with history rows.
 */
using Dapper;
using SelroTro.MotoDB.Exceptions;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Devart.Data.PostgreSql;
using static SelroTro.MotoDB.InboundManagement.Models.InboundSupply;
using SelroTro.MotoDB.InboundManagement.Models;

namespace SelroTro.MotoDB.InboundManagement
{
    public class InboundService : IInboundService
    {
        public InboundService()
        {

        }

        /// <summary>
        /// Returns id and nr_fakt_dostawcy for each requested position linked to a warehouse
        /// document; positions without dokmag_id are left out. An empty list throws
        /// ArgumentException in Utility before any query runs.
        /// </summary>
        public List<DocumentPosition> GetOnStockPositions(List<int> positions)
        {
            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                string convertedIds = Utility.ConvertIdIntoString(positions);

                string query = $@"select poz.poz_id as Id, mag.nr_fakt_dostawcy as DocNumber 
                            from pozycja poz 
                            right join dokument_mag mag on mag.dokmag_id = poz.dokmag_id
                            where poz.poz_id in ({convertedIds})
                            and poz.dokmag_id is not null";
                return connection.Query<DocumentPosition>(query).AsList();
            }
        }

        public int SaveInHistory(InboundSupply documents)
        {
            // More than one item throws before a connection opens. An empty list passes this check
            // but then fails on ItemsToSaves[0] inside the try, so it ends as a rollback and
            // IncorectInsertHistoryException.
            if(documents.ItemsToSaves.Count > 1)
            {
                throw new ArgumentOutOfRangeException("Za duzo pozycji do zapisania w historii");
            }

            // No column list is given, so the table's column order must match the order of these
            // values; the returning clause hands back the sequence value used as the new id.
            string query = @"INSERT INTO historia_zgloszenia_dostawy_online values ( nextval('historia_zgloszenia_dostawy_online_id_seq'), 
                                :positionId, :dokNumber, :prefix, :index, :confirmedQty, :comment, :action, :confirmed, :userId ) returning currval('historia_zgloszenia_dostawy_online_id_seq'); ";

            using (var connection = new SVDBManager().GetConnectionPostG())
            {
                var transaction = connection.BeginTransaction();
                try
                {
                    // DiffAction is stored as its enum name and Confirmed as T or N, the encoding
                    // IsDocumentConfirmed reads back.
                    var returnValue = connection.ExecuteScalar(query, new
                    {
                        positionId = documents.ItemsToSaves[0].PositionId,
                        dokNumber = documents.DocumentNumber,
                        prefix = documents.ItemsToSaves[0].Prefix,
                        index = documents.ItemsToSaves[0].Index,
                        confirmedQty = documents.ItemsToSaves[0].ConfirmedQuantity,
                        comment = documents.ItemsToSaves[0].Comments,
                        action = documents.ItemsToSaves[0].DiffAction.ToString(),
                        userId = documents.UserId,
                        confirmed = documents.Confirmed ? "T" : "N"
                    }, transaction);

                    transaction.Commit();

                    return Convert.ToInt32(returnValue.ToString());
                }
                catch (Exception ex)
                {
                    transaction.Rollback();

                    throw new IncorectInsertHistoryException(documents.DocumentNumber, ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs one update per item inside one transaction, so a failure on any item undoes the
        /// earlier ones. Rows are matched on pozycja_id only, so every history row of that position
        /// changes. An empty ItemsToSaves commits with no change.
        /// </summary>
        public void UpdateHistory(InboundSupply document)
        {
            using (var connection = new SVDBManager().GetConnectionPostG())
            {
                var transaction = connection.BeginTransaction();
                try
                {
                    var query = @"update historia_zgloszenia_dostawy_online 
                            set potwierdzona_ilosc = :confirmedQty,
                            komentarz = :comment,
                            akcja = :action, 
                            potwierdzone = :confimed, 
                            dok_numer = :updatedDokNumber 
                            where pozycja_id = :positionId";

                    foreach (var item in document.ItemsToSaves)
                    {
                        // A null or empty NewDocNumber keeps DocumentNumber as the stored number.
                        var returnValue = connection.Execute(query, new
                        {
                            confirmedQty = item.ConfirmedQuantity,
                            comment = item.Comments,
                            action = item.DiffAction.ToString(),
                            confimed = document.Confirmed ? "T" : "N",
                            updatedDokNumber = string.IsNullOrEmpty(document.NewDocNumber) ? document.DocumentNumber : document.NewDocNumber,
                            positionId = item.PositionId
                        }, transaction);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();

                    throw new IncorectInsertHistoryException(document.DocumentNumber, ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads one history row for the number; with no rows FirstOrDefault gives the default
        /// char, so the result is false.
        /// </summary>
        public bool IsDocumentConfirmed(string documentNumber)
        {
            using (var connection = new SVDBManager().GetConnectionPostG())
            {
                string query = "SELECT potwierdzone FROM historia_zgloszenia_dostawy_online WHERE dok_numer = :dokNumer LIMIT 1";
                return connection.Query<char>(query, new { dokNumer = documentNumber }).FirstOrDefault() == 'T';
            }
        }

        /// <summary>
        /// Replaces doc.ItemsToSaves with every history row for the first item's position and
        /// returns the same instance, so the caller's object is changed. ItemsToSaves must hold at
        /// least one item.
        /// </summary>
        public InboundSupply GetSinglePostionByPositionID(InboundSupply doc)
        {
            using (var connection = new SVDBManager().GetConnectionPostG())
            {
                string query = @"SELECT 
                                    id, 
                                    pozycja_id as PositionId, 
                                    dok_numer as DocumentNumber,
                                    prefiks as Prefix,
                                    indeks as Index,
                                    potwierdzona_ilosc as ConfirmedQuantity,
                                    komentarz as Comments,
                                    akcja as DiffAction
                            FROM historia_zgloszenia_dostawy_online WHERE pozycja_id = :positionId ";

                var itemsToSave = connection.Query<DraftItemsToSave>(query, new { positionId = doc.ItemsToSaves[0].PositionId });
                doc.ItemsToSaves = itemsToSave.ToList();

                return doc;
            }
        }

        public List<InboundSupply> LoadInboundSupplies(List<InboundSupply> positionsList)
        {
            // Returning early avoids an IN () clause with no ids.
            if(positionsList.Count == 0)
            {
                return new List<InboundSupply>();
            }

            // For example, inputs A with position 5 and B with position 7 give IN(5,7).
            string singlePostIds = string.Join(",", positionsList.Select(x => x.ItemsToSaves[0].PositionId));

            using (var connection = new SVDBManager().GetConnectionPostG())
            {
                string query = $@"SELECT 
                                    id, 
                                    pozycja_id as PositionId, 
                                    dok_numer as DocumentNumber,
                                    prefiks as Prefix,
                                    indeks as Index,
                                    potwierdzona_ilosc as ConfirmedQuantity,
                                    komentarz as Comments,
                                    akcja as DiffAction
                            FROM historia_zgloszenia_dostawy_online WHERE pozycja_id IN({singlePostIds});";

                var list = connection.Query<DraftItemsToSave>(query);

                var grouped = new Dictionary<string, InboundSupply>();

                foreach (var item in list)
                {
                    // The document number comes from the input holding this position, not from the
                    // row's dok_numer; Single throws if two inputs share a position id.
                    string docNumber = positionsList.Where(x => x.ItemsToSaves[0].PositionId == item.PositionId).Single().DocumentNumber;

                    // With rows for positions 5, 5 and 7, A gets two items and B one. Inputs whose
                    // position has no row are absent from the result.
                    if (grouped.ContainsKey(docNumber))
                    {
                        grouped[docNumber].ItemsToSaves.Add(item);
                    }
                    else
                    {
                        grouped[docNumber] = new InboundSupply
                        {
                            DocumentNumber = docNumber,
                            ItemsToSaves = new List<DraftItemsToSave> { item }
                        };
                    }
                }

                var result = grouped.Values.ToList();

                return result;
            }
        }
    }
}
