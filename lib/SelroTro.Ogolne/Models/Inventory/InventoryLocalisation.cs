using System;

namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>Status row of a location in a partial stocktake (remanent_cz_lokalizacje).</summary>
    public class InventoryLocalisation
    {
        public int Id { get; set; }
        public int LocalizationId { get; set; }
        public int UserId { get; set; }
        public LocalisationStatus Status { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
