using System;

namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>An article of a consignment location being counted (remanent_komis).</summary>
    public class CommissionInventoryItem
    {
        public string LocalisationName { get; set; }
        public string Prefix { get; set; }
        public string Index { get; set; }
        public string ArticleName { get; set; }
        public decimal TotalInventory { get; set; }
        public decimal? ConfirmedInventory { get; set; }
        public string UserName { get; set; }
        /// <summary>Time of the first scan, null when not scanned yet.</summary>
        public DateTime? Date { get; set; }
    }
}
