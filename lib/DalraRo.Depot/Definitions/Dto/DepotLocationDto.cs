namespace DalraRo.Depot.Definitions.Dto
{
    /// <summary>A storage location of a warehouse (s_lokalizacja) with its kind flags.</summary>
    public class DepotLocationDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsShopCounter { get; set; }
        public bool IsCommission { get; set; }
        public bool IsTemporaryCommission { get; set; }
        public bool IsReturns { get; set; }
        public int DepotId { get; set; }
    }
}
