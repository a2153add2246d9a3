namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>A location with its warehouse and stocktake status code (null when the location was never counted).</summary>
    public class InventoryLocalisationStatus
    {
        public int LocalisationId { get; set; }
        public int? WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public string LocalisationName { get; set; }
        public int? BranchId { get; set; }
        public int? UserId { get; set; }
        public char? Status { get; set; }

        /// <summary>The status code as a <see cref="Inventory.LocalisationStatus"/>; None when there is no code.</summary>
        public LocalisationStatus LocalisationStatus()
        {
            return Status.HasValue && Status.Value != ' ' ? (LocalisationStatus)Status.Value : Inventory.LocalisationStatus.None;
        }
    }
}
