namespace DalraRo.Depot.Definitions.Dto
{
    /// <summary>An article's stock row (mag_id) on one location, with the quantity lying there.</summary>
    public class ArticleDepotLocationDto
    {
        public int ArticleId { get; set; }
        public int ArticleDepotId { get; set; }
        public decimal Quantity { get; set; }
        public bool IsDefault { get; set; }
        public DepotLocationDto DepotLocation { get; set; }
    }
}
