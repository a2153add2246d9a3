/*
 * Reads and changes partial-inventory location statuses in remanent_cz_lokalizacje and joins
 * s_lokalizacja and s_magazyn to add location and warehouse names. The read methods log errors via
 * SVLog and return an empty array or an empty object instead of throwing. The write methods log
 * and rethrow a generic Exception, except RemoveLocalisationStatus, which runs on the caller's
 * connection with no handling. The _connection field is reassigned and disposed inside each
 * method's using block, so it carries no usable connection between calls. Status 'F' marks a
 * finished location: one method sets it for a document's location and another deletes every such
 * row.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using SelroTro.Ogolne.Models.Inventory;
using Dapper;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    internal class PartialInventoryLocalisationStatusSource
    {
        private IDbConnection _connection;

        internal InventoryLocalisationStatus[] GetLocalisationStatus()
        {
            // The LEFT JOINs keep status rows whose location or warehouse is missing, with the
            // name, warehouse and branch columns left null. reg.Status has no alias and maps to
            // the Status property by name.
            string sqlQuery =
                @"SELECT reg.lokalizacja_id AS LocalisationId
                                    , mag.nr_magazynu AS WarehouseId
                                    , lok.nazwa AS LocalisationName
                                    , mag.nazwa AS WarehouseName
                                    , reg.Status
                                    , mag.filia_id AS BranchId
                            FROM remanent_cz_lokalizacje AS reg
                            LEFT JOIN s_lokalizacja lok ON lok.lokalizacja_id = reg.lokalizacja_id
                            LEFT JOIN s_magazyn mag ON mag.nr_magazynu = lok.nr_magazynu ";

            try
            {
                using (_connection = new SVDBManager().GetConnectionPostG())
                    return _connection.Query<InventoryLocalisationStatus>(sqlQuery).ToArray();
            }
            catch (Exception E)
            {
                new SVLog().ZapiszBlad("GetLocalisationStatus", "Metoda zwracająca statusy lokalizacji w kontekscie remanentu częściowego", E);
                // An empty array on error lets callers iterate without a null check; the failure
                // is visible only in the log.
                return new InventoryLocalisationStatus[0];
            }
        }

        internal void RemoveLocalisationStatus(int localisationId, IDbConnection conn)
        {
            // Removes every status row for the location, uses the caller's connection without a
            // transaction, and lets any exception propagate.
            string strQuery = "DELETE FROM remanent_cz_lokalizacje WHERE lokalizacja_id = :localisationId";

            conn.Execute(strQuery, new { localisationId });
        }

        internal void SetFinisedStatusByDocument(int docId)
        {
            // The subquery is compared with =, so it must return at most one location. If the
            // document is linked to several, PostgreSQL raises an error, which is logged and
            // rethrown below. If it is linked to none, no row is updated.
            var QSql = @"UPDATE remanent_cz_lokalizacje 
                                SET status = 'F'
                                WHERE lokalizacja_id = (SELECT lokalizacja_id FROM remanent_cz_dokumenty_powiazanie WHERE dokument_id = :docId) ";

            try
            {
                using (_connection = new SVDBManager().GetConnectionPostG())
                    _connection.Execute(QSql, new { docId });
            }
            catch (Exception E)
            {
                new SVLog().ZapiszBlad("Edit PartialInventoryLocalisationStatusSource", "Metoda zwracająca statusy lokalizacji w kontekscie remanentu częściowego", E);
                // The original exception is not attached as the inner exception, so its details
                // survive only in the log.
                throw new Exception("Nie udało się edytować pozycji w tabeli remanent_cz_lokalizacje");
            }
        }

        internal InventoryLocalisationStatus GetSingleLocalisationStatus(int localisationId)
        {
            // Unlike the list query, this one returns UserId and no BranchId. QueryFirstOrDefault
            // keeps the first of several rows and gives null when none match.
            string sqlQuery =
                @"SELECT reg.lokalizacja_id as LocalisationId
                                    , mag.nr_magazynu as WarehouseId
                                    , lok.nazwa as LocalisationName
                                    , mag.nazwa as WarehouseName
                                    , reg.Status
                                    , reg.uzyt_id as UserId
                            FROM remanent_cz_lokalizacje as reg
                            LEFT JOIN s_lokalizacja lok ON lok.lokalizacja_id = reg.lokalizacja_id
                            LEFT JOIN s_magazyn mag ON mag.nr_magazynu = lok.nr_magazynu  
                            WHERE reg.lokalizacja_id = :localisationId";

            try
            {
                using (_connection = new SVDBManager().GetConnectionPostG())
                    return _connection.QueryFirstOrDefault<InventoryLocalisationStatus>(sqlQuery, new { localisationId });
            }
            catch (Exception E)
            {
                new SVLog().ZapiszBlad("GetLocalisationStatus", "Metoda zwracająca statusy lokalizacji w kontekscie remanentu częściowego", E);
                // On error it returns a new default object, whereas a missing row yields null from
                // the query above.
                return new InventoryLocalisationStatus();
            }
        }

        internal InventoryLocalisationStatus[] GetWarehouseLocalisationsStatuses(int warehouseId)
        {
            // The comma join binds looser than RIGHT JOIN, so every location is kept even without
            // a status row and is then limited to warehouseId and komis = 'N'. Five such
            // locations, two of them with status rows, give five rows; three have null Status and
            // UserId. A location with several status rows appears once for each.
            string sqlQuery =
                @"SELECT lok.lokalizacja_id as LocalisationId
                                    , mag.nr_magazynu as WarehouseId
                                    , lok.nazwa as LocalisationName
                                    , mag.nazwa as WarehouseName
                                    , reg.Status
                                    , reg.uzyt_id as UserId
                            FROM 
                                    s_magazyn as mag,
                                    remanent_cz_lokalizacje as reg
                                    RIGHT JOIN s_lokalizacja lok ON lok.lokalizacja_id = reg.lokalizacja_id
                            WHERE 
                                    lok.nr_magazynu = mag.nr_magazynu 
                                    AND mag.nr_magazynu = :warehouseId
                                    AND lok.komis = 'N'";

            try
            {
                using (_connection = new SVDBManager().GetConnectionPostG())
                    return _connection.Query<InventoryLocalisationStatus>(sqlQuery, new { warehouseId }).ToArray();
            }
            catch (Exception E)
            {
                new SVLog().ZapiszBlad("GetLocalisationStatus", "Metoda zwracająca statusy lokalizacji w danym magazynie w kontekscie remanentu częściowego", E);
                return new InventoryLocalisationStatus[0];
            }
        }

        internal void RemoveBFinisedLocalization()
        {
            // Deletes finished rows for all locations at once, with no location or document
            // filter.
            var QSql = @"DELETE FROM remanent_cz_lokalizacje WHERE status = 'F'";

            try
            {
                using (_connection = new SVDBManager().GetConnectionPostG())
                    _connection.Execute(QSql);
            }
            catch (Exception E)
            {
                new SVLog().ZapiszBlad("RemoveBFinisedLocalization PartialInventoryLocalisationStatusSource", "Metoda usuwająca ", E);
                throw new Exception("Nie udało się edytować pozycji w tabeli remanent_cz_lokalizacje");
            }
        }

        internal void Edit(InventoryLocalisation s)
        {
            // Updates every row of the location. Status is cast to char so the column receives a
            // single character.
            var QSql = @"UPDATE remanent_cz_lokalizacje 
                                SET status = :Status
                                WHERE lokalizacja_id = :LocalizationId; ";

            try
            {
                using (_connection = new SVDBManager().GetConnectionPostG())
                    _connection.Execute(QSql, new { Status = (char)s.Status, s.LocalizationId });
            }
            catch (Exception E)
            {
                new SVLog().ZapiszBlad("Edit PartialInventoryLocalisationStatusSource", "Metoda zwracająca statusy lokalizacji w kontekscie remanentu częściowego", E);
                throw new Exception("Nie udało się edytować pozycji w tabeli remanent_cz_lokalizacje");
            }
        }

        internal void Create(InventoryLocalisationStatus s)
        {
            // The VALUES list has no column list, so the four values bind to the table's columns
            // in their declared order. Status is passed as s.Status, without the char cast that
            // Edit uses.
            var QSql = @"INSERT INTO remanent_cz_lokalizacje VALUES (:LocalisationId, :WarehouseId, :Name, :LocalisationStatus )";

            try
            {
                using (_connection = new SVDBManager().GetConnectionPostG())
                    _connection.Execute(QSql, new { s.LocalisationId, s.WarehouseId, Name = s.LocalisationName, LocalisationStatus = s.Status });
            }
            catch (Exception E)
            {
                new SVLog().ZapiszBlad("Create PartialInventoryLocalisationStatusSource", "Metoda zwracająca statusy lokalizacji w kontekscie remanentu częściowego", E);
                throw new Exception("Nie udało się wpisać pozycji do tabeli remanent_cz_lokalizacje");
            }
        }

    }
}
