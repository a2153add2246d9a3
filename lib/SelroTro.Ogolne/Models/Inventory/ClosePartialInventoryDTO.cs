using SelroTro.Ogolne.Dto.Magazyn;

namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>What closing a partial-stocktake document needs: the document, its kind and who closes it where.</summary>
    public class ClosePartialInventoryDTO
    {
        public GenerateDocumentType DocumentType { get; set; }
        public int DocumentId { get; set; }
        public string DocumentName { get; set; }
        public int BranchId { get; set; }
        public int SummaryOption { get; set; }
        public string Station { get; set; }
        public int UserId { get; set; }
        public bool CommissionInventory { get; set; }
    }
}
