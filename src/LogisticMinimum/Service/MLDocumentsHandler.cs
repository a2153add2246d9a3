/*
 * Reads and writes the delivery records of warehouse documents in PostgreSQL through Dapper. Each
 * method opens its own connection. GetUnshippedDocuments loads a contractor's documents with their
 * delivery rows, and SaveFinalDateAndRoute stores the final route and date computed for them.
 * UpdateDocumentShipment moves documents to another delivery and rewrites each document's shipment
 * label. Both write methods run their updates in one transaction, log any failure and then throw a
 * generic exception.
 */
using SelroTro.MotoDB.LogisticMinimum.Abstract;
using SelroTro.MotoDB.LogisticMinimum.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using System.Data;
using System.Data.Common;


namespace SelroTro.MotoDB.LogisticMinimum.Service
{
    public class MLDocumentsHandler : IMLDocumentsHandler
    {

        public bool CheckIfDocumentIsAlreadyShipped(string documentNumber)
        {
            bool shippingCompleted = false;

            const string query = @"SELECT dmag.final_date FROM dokument_mag_dostawy dmag LEFT JOIN dokument_mag dd on dd.dokmag_id = dmag.dokmag_id WHERE dd.numer = :documentNumber;";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {

                // With no matching row this gives null, so the result is false. More than one
                // matching row makes it throw, and nothing here catches that.
                var date = conn.QuerySingleOrDefault<DateTime?>(query, new { documentNumber });

                // A document counts as shipped as soon as its delivery row has any final_date.
                shippingCompleted = date.HasValue;

            }


            return shippingCompleted;
        }

        public List<MLDocument> GetUnshippedDocuments(int contractorId, DateTime startingDate)
        {
            // The aliases come from nameof, so Dapper maps each column to the MLDocument property
            // of the same name. Only documents issued strictly after startingDate that have a
            // delivery row are kept. A document with several delivery rows appears once per row.
            string query = $@"SELECT dmag.dokmag_id AS {nameof(MLDocument.DocumentId)}
                            , dmag.numer AS {nameof(MLDocument.DocumentName)}
                            , dmag.netto AS {nameof(MLDocument.NetValue)}
                            , (dmag.netto + dmag.vat) AS {nameof(MLDocument.GrossValue)}
                            , dmag.data_wystawienia AS {nameof(MLDocument.CreatedDate)} 
                            , dmd.tr_id_final AS {nameof(MLDocument.FinalRouteId)} 
                            , dmd.final_date AS {nameof(MLDocument.FinalDate)} 
                            , dmd.dost_id AS {nameof(MLDocument.CurrentDeliveryId)} 
                            , dmd.tr_id AS {nameof(MLDocument.CurrentRouteId)} 
                            , dmd.spodziewany_wyjazd AS {nameof(MLDocument.ExpectedShippingDate)} 
                            FROM dokument_mag dmag
                            LEFT JOIN dokument_mag_dostawy dmd ON dmd.dokmag_id = dmag.dokmag_id
                            WHERE dmag.kontr_id = :contractorId AND (final_date >= :minFinalDate OR final_date IS NULL) 
                            AND dmag.data_wystawienia > :startingDate AND dmag.dokmag_id IN (SELECT dokmag_id FROM dokument_mag_dostawy) ;";

            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    // minFinalDate is local time minus one day. If the call runs at 10:00, a
                    // final_date of 09:00 the day before is excluded, while one of 11:00 the day
                    // before is kept.
                    return conn.Query<MLDocument>(query, new { contractorId, startingDate, minFinalDate = DateTime.Now.AddDays(-1) }).ToList();
                }

            }
            catch (Exception e)
            {
                // On any error the caller gets an empty list, which looks the same as having no
                // documents.
                new SVLog().ZapiszBlad("GetUnshippedDocuments", "Pobieranie dokumentow MAG dla kontrahenta w kontekscie Minimum logistycznym", e);
                return new List<MLDocument>();
            }


        }

        public void SaveFinalDateAndRoute(List<MLDocument> docs)
        {
            const string query = "UPDATE dokument_mag_dostawy SET tr_id_final = " +
                ":trIdFinal, final_date = :finalDate WHERE dokmag_id = :doc";

            try
            {
                using(PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    PgSqlTransaction trans = conn.BeginTransaction();

                    try
                    {
                        // Each document updates the delivery row with its own dokmag_id. An empty
                        // list commits without changing anything.
                        foreach (var doc in docs)
                        {
                            conn.Execute(query, new { trIdFinal = doc.FinalRouteId, finalDate = doc.FinalDate, doc = doc.DocumentId, tr_id = doc.CurrentRouteId }, transaction: trans);
                        }

                        conn.Commit();
                    }
                    catch (Exception e)
                    {
                        conn.Rollback();
                        // The rethrow lets the outer catch log the cause. The caller then sees
                        // only the generic exception below.
                        throw e;
                    }
                }

            }
            catch (Exception e)
            {
                new SVLog().ZapiszBlad("SaveFinalDateAndRoute", "Zapisywanie danych dla Minimum logistycznego (update)", e);
                throw new Exception("Nie udało się zaktualizować trasy dla minimum logistycznego");
            }


        }

        public void UpdateDocumentShipment(List<MLDocumentUpdateShipment> doc)
        {

            // An empty list returns before any connection is opened.
            if(doc.Any() == false) { return; }

            // final_date is cleared, so a moved document is no longer reported as shipped.
            // GetUnshippedDocuments picks it up again through the "final_date IS NULL" branch.
            const string query = @"UPDATE dokument_mag_dostawy SET dost_id = :newShipmentId, spodziewany_wyjazd = :newDate, tr_id = :newRouteId, final_date = null   
                                WHERE dokmag_id = :doc";

            try
            {
                using(PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    PgSqlTransaction trans = conn.BeginTransaction();

                    try
                    {
                        foreach (var one in doc)
                        {
                            conn.Execute(query, new { newShipmentId = one.NewShipmentId, doc = one.DocumentId, newRouteId = one.RouteId, 
                                newDate = one.NewDate },
                                transaction: trans);

                            // After each delivery row is updated, the label on the document itself
                            // is rewritten as well.
                            UpdateShipmentForWarehouseDocument(one.DocumentId, one.ShipmentName, conn);
                        }

                        trans.Commit();
                    }
                    catch (Exception e)
                    {
                        trans.Rollback();
                        throw e;
                    }
                }

            }
            catch (Exception e)
            {
                new SVLog().ZapiszBlad("UpdateDocumentShipment", "Update trasy dokumentu, Minimum logistycznego", e);
                // The original exception is only in the log; callers get this generic message.
                throw new Exception("Nie udało się zaktualizować trasy dla minimum logistycznego");
            }


        }

        /// <summary>
        /// Sets dokument_mag.trasa_odbior to the given shipment name for one document, using the
        /// caller's open connection.
        /// </summary>
        private void UpdateShipmentForWarehouseDocument(int docId, string newShipment, IDbConnection conn)
        {
            const string query = "UPDATE dokument_mag SET trasa_odbior = :newShipment WHERE dokmag_id = :docId";

            conn.Execute(query, new { newShipment, docId });
        }

    }
}
