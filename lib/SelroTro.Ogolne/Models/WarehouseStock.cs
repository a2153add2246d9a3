namespace SelroTro.Ogolne.Models
{
    /// <summary>Free stock of an article in one warehouse.</summary>
    public class WarehouseStock
    {
        public int ArtId { get; set; }
        public decimal Stock { get; set; }
        public string WarehouseName { get; set; }
    }
}
