/*
 * Coordinates a partial inventory of a single warehouse localisation by delegating to
 * collaborators that the constructor creates once per instance. The usual path checks whether the
 * localisation may be counted, begins the inventory, collects counted positions, then generates
 * documents whose ids are recorded against the localisation in a helper table. Each generated
 * document is later closed on its own, either by the PZ path or by the minus path, before
 * quantities, history and status follow. A revert undoes status, generated documents and links
 * inside a single database transaction.
 */
using System;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Dtos.Remanent;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Helpers;
using SelroTro.MotoDB.Remanent.Models.ArticlesAmount;
using SelroTro.MotoDB.Remanent.Services;
using SelroTro.MotoDB.Remanent.Services.Source;
using SelroTro.Ogolne.Abstractions.Inventory;
using SelroTro.Ogolne.Dto.Magazyn;
using SelroTro.Ogolne.Models.Inventory;
using LocalisationStatus = SelroTro.Ogolne.Models.Inventory.LocalisationStatus;

namespace SelroTro.RemanentRynek.Services;

public class PartialInventoryService : IGenerateInventoryDocuments{

    private readonly IPartialInventoryPartialSource _inventoryService;
    private readonly InventorySpecialOperations _iso;
    private readonly IPartialInventoryLocalisationStatusHandler _localisationService;
    private readonly PartialInventoryCloseInventoryProcessService _closeInventorySource;
    private readonly IPartialInventoryDocumentHandler _inventoryDocumentHelper;
    private readonly IPartialInventoryDocumentManager _documentManager;
    private readonly IPartialInventoryHistoryService _historyService;
    /// <summary>
    /// Concrete collaborators are built directly here, so every instance holds its own set, and
    /// swapping one means editing this constructor.
    /// </summary>
    public PartialInventoryService() {
        _inventoryService = new PartialInventorySource();
        _iso = new InventorySpecialOperations(new PartialInventorySnapshotHandler());
        _localisationService = new PartialInventoryLocalisationStatusHandler();
        _closeInventorySource = new PartialInventoryCloseInventoryProcessService();
        _inventoryDocumentHelper = new PartialInventoryLinkedDocument();
        _documentManager = new PartialInventoryDocumentManager();
        _historyService = new PartialInventoryHistoryService();
    }
    public string CheckIfPartialRemanentCanBeStarted(int localisationId,int userId) {
        var checker = new LocalisationInvenvtoryAvailabilityHandler();
        // The availability answer is passed back unchanged as a string; this method adds no
        // interpretation of its own.
        var answer = checker.CheckLocalisationAvability(localisationId,userId);
        return answer;
    }

    public void BeginTemporaryInventory(int userId, int localisationId) {
        _inventoryService.BeginPartialInventory(userId,localisationId);
    }

    public byte AddPositionToLocalisationPartialInventory(int localisationId, int articleId, decimal qty, int userId) {
       return _inventoryService.AddPositionToLocalisationPartialInventory(localisationId,articleId,qty,userId);
    }

    public bool GeneratePartialRemanentDocument(int localisationId,int userId) {
        // A localisation id of zero returns false at once, so nothing is generated and nothing is
        // written to the helper table.
        if (localisationId == 0) return false;
        // Branch and warehouse are looked up from the localisation. The currency is the default
        // one, and the summary option comes from the global setting.
        TempRemanentDoc rem = new TempRemanentDoc() {
            FiliaId = new SVMagazyn().GetBranchIdbasedOnLocalisationId(localisationId),
            CurrencyId = new SVKursyWalut().ZwrocWaluteDomyslna(),
            LocalisationId = localisationId,
            UserId = userId,
            SumOption = (int)Ogolne.CLOgolne.SposobPodsumowania,
            WarehouseId = _iso.GetWarehouseNumberbasedOnLocalisation(localisationId)
        };
        // The document is passed by ref, so the source can fill in or replace it, including its
        // GeneratedDoc list, which is read in the next step.
        var ans = _inventoryService.GeneratePartialRemanentDocument(ref rem);
        // Generated ids are recorded whatever value ans holds, and ans is returned only after
        // that.
        SaveNewDocumentsIdInHelperTable(rem);
        return ans;
    }

    private void SaveNewDocumentsIdInHelperTable(TempRemanentDoc rem) {
        // A fresh PartialInventoryLinkedDocument is created here instead of reusing the instance
        // field of the same concrete type.
        IPartialInventoryDocumentHandler helper = new PartialInventoryLinkedDocument();
        foreach (var doc in rem.GeneratedDoc) {
            helper.Create(new PartialInventoryDocument() {
                LocalisationId = rem.LocalisationId,
                DocumentType = doc.DocumentType.ToString().Substring(0,1),
                DocumentId = doc.Id
            });
        }
    }

    public void RevertInventoryProcess(int localisationId) {
        try {
            using (var con = new SVDBManager().GetConnectionPostG()) {
                var   transaction = con.BeginTransaction();
              
                try {
                    //Blokada lokalizacji dla operacji handlowych
                    LockHandler.HandleSaleLock(localisationId, OperationType.Remanent, con);
                    var inventoryLocalisation = new InventoryLocalisation() {
                        LocalizationId = localisationId,
                        Status = LocalisationStatus.Available
                    };
                    // Resetting the status to Available, removing the generated documents and
                    // removing their links all share the connection, and Commit runs only after
                    // all three succeed.
                    _localisationService.Edit(inventoryLocalisation, con);
                    _documentManager.RemoveGeneratedDocumentsByLocalisationId(localisationId,con);
                    _inventoryDocumentHelper.RemoveAllDocLinkedWithLocalisation(localisationId, con);
                    transaction.Commit();
                } catch (Exception ex) {
                    // A failure in any step rolls all of them back, is logged, and is then
                    // rethrown into the outer catch.
                    transaction.Rollback();
                    new SVLog().ZapiszBlad("RevertInventoryProcess",
                        "Metoda cofająca zmiany w remanencie częściowym", ex);
                    throw ex;
                }
            }
        } catch (Exception ex) {
            new SVLog().ZapiszBlad("RevertInventoryProcess",
                "Metoda cofająca zmiany w remanencie częściowym," ,
                ex);
            // Failures, including the rethrown ones, are logged again and replaced by a generic
            // message; the original exception is not attached as inner exception.
            throw new Exception("Nie udało się wycofać remanentu częściowego");
        }
    }

    public void ResetPartialRemanentScan(int userId,int localisationId) {
        // Scans are cleared by localisation only; userId takes no part in it.
        _iso.ClearAllPartialScansPosition(localisationId);
    }
    
    public void FinishLocalInventory(int userId, int localizationId, bool isDokExists) {
        _inventoryService.FinishLocalInventory(userId,localizationId,isDokExists);
    }

    public void ClosePartialInventory(ClosePartialInventoryDTO doc) {
        // PZ documents go through the PZ generation path. Every other document type goes through
        // the minus path, which also takes the commission flag.
        if (doc.DocumentType == GenerateDocumentType.Pz) {
            _closeInventorySource.GeneratePzKRemRyn(doc.DocumentId, doc.DocumentName, doc.BranchId, doc.SummaryOption, doc.Station, doc.UserId);
        }
        else {
            _closeInventorySource.CloseInventoryMinus(doc.DocumentId, doc.UserId, doc.SummaryOption,doc.BranchId, doc.CommissionInventory);
        }
        // After the document is handled, the warehouse localisation quantities are updated,
        // history is saved and the status is set to finished, all by document id. The link to the
        // document is removed last.
        _inventoryDocumentHelper.UpdateWarehouseLocalisationQuantity(doc.DocumentType,doc.DocumentId);
        _historyService.SaveInHistory(doc.DocumentId, doc.UserId, doc.DocumentType);
        _localisationService.SetFinisedStatusByDocument(doc.DocumentId);
        _inventoryDocumentHelper.RemovePartialInventoryDocumentHandler(doc.DocumentId);
    }

    public decimal GetAmountOfArticles(ref int artId, ref int localizationId, ref int userId) {
        // The ref arguments are copied into a query object, which is itself passed by ref to the
        // source.
        var query = new ArticlesAmount() {
            ArticleId = artId,
            LocalizationId = localizationId,
            UserId = userId
        };
       return _inventoryService.GetArticlesAmount(ref query);
    }

    public int AddNewArticleToLocalisationPartialInventory(int artId, int localisationId, int warehouseId, int userId) {
        try {
            IPartialInventoryScanExtension scanHandler = new PartialInventoryScanHandler();
            scanHandler.AddNewArticleToLocalisation(artId,localisationId,warehouseId,userId);
        } catch (Exception e) {
            new SVLog().ZapiszBlad("AddNewArticleToLocalisationPartialInventory", "Dodanie artykulu do mag_lokalizacja przez remanent czesciowy",e);
            // Any exception is logged and reported as 0 instead of propagating, and 1 means
            // success.
            return 0;
        }

        return 1;
    }
    public bool IsDuringPartialInventory() {
        return _iso.IsDuringPartialInventory();
    }
}
