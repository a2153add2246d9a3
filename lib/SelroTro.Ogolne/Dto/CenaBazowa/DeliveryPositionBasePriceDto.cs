namespace SelroTro.Ogolne.Dto.CenaBazowa
{
    /// <summary>Base price of an article given on a delivery note.</summary>
    public class DeliveryPositionBasePriceDto
    {
        public int ArticleId { get; set; }
        public decimal BasePrice { get; set; }
        public int DeliveryNoteId { get; set; }
    }
}
