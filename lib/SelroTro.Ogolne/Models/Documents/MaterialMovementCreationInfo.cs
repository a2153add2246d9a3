namespace SelroTro.Ogolne.Models.Documents
{
    /// <summary>Ids of the documents created for one inter-warehouse transfer (MM, its goods receipt and its goods issue).</summary>
    public class MaterialMovementCreationInfo
    {
        public int MaterialMovementId { get; set; }
        public int GoodsReceiptId { get; set; }
        public int DeliveryNoteId { get; set; }
    }
}
