namespace SelroTro.Ogolne.Dto.Dokument
{
    /// <summary>Id and kind of a warehouse document.</summary>
    public class WarehouseDocumentDto
    {
        public int DocumentId { get; set; }
        public string DocumentType { get; set; }
    }
}
