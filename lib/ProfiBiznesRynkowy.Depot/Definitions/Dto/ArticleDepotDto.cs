namespace ProfiBiznesRynkowy.Depot.Definitions.Dto
{
    /// <summary>An article's stock row in a warehouse: mag_id, article, branch and warehouse number.</summary>
    public class ArticleDepotDto
    {
        public int Id { get; set; }
        public int ArticleId { get; set; }
        public int BranchId { get; set; }
        public int DepotId { get; set; }
    }
}
