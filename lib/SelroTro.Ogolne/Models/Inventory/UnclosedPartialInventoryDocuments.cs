namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>An open PLUS-R/MINUS-R document made by a partial stocktake.</summary>
    public class UnclosedPartialInventoryDocuments
    {
        public int DocumentId { get; set; }
        public string DocumentName { get; set; }
    }
}
