using System;

namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>One scan of an article in a location during a partial stocktake (remanent_cz_skan).</summary>
    public class InventoryPartialScan
    {
        public int IpsId { get; set; }
        public int ArticleId { get; set; }
        public int LocalisationId { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public decimal Quantity { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>Location name.</summary>
        public string Name { get; set; }
        public string Prefiks { get; set; }
        public string Index { get; set; }
        /// <summary>Article name.</summary>
        public string NameA { get; set; }
    }
}
