namespace SelroTro.Ogolne.Models
{
    /// <summary>An article with stock in a warehouse: total, issued (WZ) and reserved (RZ) quantities.</summary>
    public class LocalisationStatus
    {
        public int ArticleID { get; set; }
        public string Prefix { get; set; }
        public string Index { get; set; }
        public string Name { get; set; }
        public double WarehouseQty { get; set; }
        public double WZ { get; set; }
        public double RZ { get; set; }
    }
}
