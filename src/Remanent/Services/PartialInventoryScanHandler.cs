/*
 * Handles scanned partial-inventory items. The data operations and scan queries go to a
 * PartialInventoryScanSource that the constructor creates. The routine that links an article to a
 * localisation uses SVMagazyn directly.
 */
using System;
using System.Collections.Generic;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.MotoDB.Remanent.Models.ArticlesAmount;
using SelroTro.MotoDB.Remanent.Services.Source;
using SelroTro.Ogolne.Models.Inventory;

namespace SelroTro.MotoDB.Remanent.Services
{
    public class PartialInventoryScanHandler : IDataOperations<InventoryPartialScan>, IPartialInventoryScanExtension
    {
        private readonly PartialInventoryScanSource _service;

        public PartialInventoryScanHandler()
        {
            _service = new();
        }

        public void Add(InventoryPartialScan sourceData)=> _service.Add(sourceData);
        public void Edit(InventoryPartialScan sourceData) => _service.Edit(sourceData);
        public InventoryPartialScan[] GetAllPositions()=> _service.GetAllPositions();
        public List<InventoryPartialScan> GetPositions(List<InventoryPartial> rs_ids) => _service.GetPositions(rs_ids);
        public InventoryPartialScan GetSinglePosition(int id) => _service.GetSinglePosition(id);
        public void Remove(int[] id) => _service.Remove(id);

        public List<InventoryPartialScan> GetAllScanItems(decimal art_id, decimal locationID)=> _service.GetAllScanItems(art_id, locationID);
        /// <summary>
        /// data is passed by ref straight through to the source, so any change the source makes to
        /// it reaches the caller's variable.
        /// </summary>
        public decimal GetArticlesAmount(ref ArticlesAmount data)=> _service.GetArticlesAmount(ref data);
        public KeyValuePair<char, int> GetStatus(int localizationId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A new SVMagazyn is created for each call. The article, localisation, warehouse and user
        /// ids are passed on, with a literal 0 as the fourth argument.
        /// </summary>
        public void AddNewArticleToLocalisation(int artId, int localisationId, int warehouseId, int userId)
        {
            new SVMagazyn().DodajLokalizacjaDoArtykulu(artId, localisationId, warehouseId, 0, userId);
        }
    }
} 
