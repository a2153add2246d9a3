/*
 * Coordinates the partial inventory of one location. Starting it builds the snapshot, the sale
 * lock and an Active status; scans are then recorded, an inventory document can be generated, and
 * finishing removes snapshot and scans, sets the final status and unblocks the articles. The
 * multi-step operations open one PostgreSQL connection with a transaction and pass it to the
 * helpers that accept one, so those steps commit or roll back together. Failures are handled in
 * different ways: starting and generating log them and continue, adding a scan returns 0, and
 * finishing throws to the caller.
 */
using System;
using System.Data;
using SelroTro.MotoDB.Dtos.Remanent;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Helpers;
using SelroTro.MotoDB.Remanent.Models.ArticlesAmount;
using SelroTro.Ogolne.Models.Inventory;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    internal class PartialInventorySource : IPartialInventoryPartialSource
    {
        #region pola prywatne
        private readonly GenerateInventoryDocument _gid;
        private readonly InventorySpecialOperations _iso;

        /// <summary>
        /// _inventoryService and _scanAction are two separate PartialInventoryScanHandler instances
        /// seen through different interfaces. In the same way, _iso and _snapshotHandler each use
        /// their own PartialInventorySnapshotHandler.
        /// </summary>
        private readonly IDataOperations<InventoryPartialScan> _inventoryService;
        private readonly IDataOperationsExtension<InventoryPartial> _snapshotHandler;
        private readonly IPartialInventoryScanExtension _scanAction;
        private readonly IPartialInventoryLocalisationStatusHandler _localisation;

        private readonly PartialInventoryLocalisationSource _status;
        #endregion
        public PartialInventorySource()
        {
            this._gid = new GenerateInventoryDocument();
            this._inventoryService = new PartialInventoryScanHandler();
            this._iso = new InventorySpecialOperations(new PartialInventorySnapshotHandler());
            this._scanAction = new PartialInventoryScanHandler();
            this._localisation = new PartialInventoryLocalisationStatusHandler();
            this._snapshotHandler = new PartialInventorySnapshotHandler();
            this._status = new PartialInventoryLocalisationSource();
        }

        #region metody publiczne

        public bool GeneratePartialRemanentDocument(ref TempRemanentDoc rem)
        {
            bool result = false;

            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    PgSqlTransaction transaction = conn.BeginTransaction();

                    try
                    {
                        // A false result from GenerateDocument is still committed; only an
                        // exception rolls back, and then result stays false.
                        result = this._gid.GenerateDocument(ref rem, conn);
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        // The rolled-back documents are not kept in the list, so no link is saved for them.
                        rem.GeneratedDoc.Clear();
                        new SVLog().ZapiszBlad(nameof(this.GeneratePartialRemanentDocument), "Metoda generująca dokument remanentowy,", ex);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Reached when creating the connection or the transaction fails, or when the
                // rollback handling itself throws; the failure is logged and reported as false.
                new SVLog().ZapiszBlad(nameof(this.GeneratePartialRemanentDocument), "Metoda generująca dokument remanentowy", ex);
                return false;
            }
        }

        public void BeginPartialInventory(int userId, int localisationId)
        {
            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    PgSqlTransaction transaction = conn.BeginTransaction();

                    // The ids go by ref, so every following step uses the values they hold after
                    // the snapshot check. When the check returns true, nothing is done and the
                    // open transaction is dropped without a commit.
                    if (!this.GetSnapshotStatus(ref userId, ref localisationId, conn))
                    {
                        try
                        {
                            // Any earlier status of the location is removed first, so the Active
                            // status built below replaces it.
                            this._localisation.RemoveLocalisationStatus(localisationId, conn);

                            InventoryLocalisation newLacolisation = new InventoryLocalisation
                            {
                                LocalizationId = localisationId,
                                UserId = userId,
                                Status = LocalisationStatus.Active,
                                CreatedDate = DateTime.Now
                            };

                            // The snapshot and the sale lock are written on this connection before
                            // the status is added. A failure in any step rolls the transaction
                            // back and is logged, but it is not passed on to the caller.
                            this._iso.CreateSnapshot(userId, localisationId, conn);
                            LockHandler.HandleSaleLock(localisationId, OperationType.Remanent, conn);
                            this._status.AddLocalizationStatus(newLacolisation);

                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            new SVLog().ZapiszBlad(nameof(this.BeginPartialInventory), "Metoda generująca dokument remanentowy,", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(this.BeginPartialInventory), "Metoda generująca dokument remanentowy", ex);
            }
        }

        public byte AddPositionToLocalisationPartialInventory(int localisationId, int articleId,
            decimal qty, int userId)
        {
            try
            {
                this._inventoryService.Add(new InventoryPartialScan
                {
                    UserId = userId,
                    Quantity = qty,
                    LocalisationId = localisationId,
                    ArticleId = articleId
                });

                // 1 means the scan row was written; 0 means the insert failed and was logged.
                return 1;
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad(nameof(this.AddPositionToLocalisationPartialInventory),
                    $"Metoda wpisywania pozycji do tabeli remanent_cz_skan", ex);
                return 0;
            }
        }

        public void ResetPartialInventoryLocalization(int userId, int localizationId)
        {
            // There is no try block here, so exceptions from the removal reach the caller.
            this._iso.RemoveScanByLocalisation(localizationId, userId);
        }

        public void FinishLocalInventory(int userId, int localizationId, bool isDokExists)
        {
            try
            {
                using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
                {
                    // The transaction object is not kept; the connection's own Commit and Rollback
                    // below end it.
                    conn.BeginTransaction();

                    try
                    {
                        // The snapshot delete runs on this connection, so the rollback below
                        // restores it.
                        this._snapshotHandler.RemovePartialSnapshot(localizationId, conn);
                        // If a document already exists, the location becomes Finished; otherwise
                        // it becomes ScanningFinished.
                        this.ChangeLocalisationStatus(ref localizationId, conn, isDokExists ? LocalisationStatus.Finished :
                            LocalisationStatus.ScanningFinished);
                        // The scans of every user in the location are removed, on this connection
                        // as well.
                        new PartialInventoryScanSource().RemoveBasedOnLocalisation(localizationId, conn, null);

                        // Articles of the location are unblocked last, on the same connection, so
                        // a failure here also undoes the deletions and the status change.
                        LockHandler.TryToUnblockArticles(localizationId, conn);

                        conn.Commit();
                    }
                    catch (Exception ex)
                    {
                        conn.Rollback();
                        new SVLog().ZapiszBlad(nameof(this.FinishLocalInventory),
                            $"Metoda zamykająca inwentaryzacje częściową dla lokalizacji {localizationId}",
                            ex);
                        // The outer catch below catches this exception again, so the caller sees
                        // this message wrapped in a second exception.
                        throw new Exception($"Nie udało się zamknąć inwentaryzacji częściowej");
                    }

                }
            }
            catch (Exception ex)
            {
                // Interpolating ex puts its full ToString text, stack trace included, into the
                // message of the new exception.
                throw new Exception($"Nie udało się zamknąć inwentaryzacji częściowej {ex}");
            }
        }

        private void ChangeLocalisationStatus(ref int localizationId, IDbConnection conn, LocalisationStatus status)
        {
            // Only the id and the status are filled in; other properties keep their defaults.
            var localisationInfo = new InventoryLocalisation
            {
                LocalizationId = localizationId,
                Status = status
            };

            this._localisation.Edit(localisationInfo, conn);
        }

        public decimal GetArticlesAmount(ref ArticlesAmount data)
        {
            return this._scanAction.GetArticlesAmount(ref data);
        }

        private bool GetSnapshotStatus(ref int userId, ref int localizationId, IDbConnection conn)
        {
            return this._iso.GetSnapshotStatus(ref userId, ref localizationId, conn);
        }

        #endregion
    }
}
