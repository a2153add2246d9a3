namespace SelroTro.Ogolne.Dto.Dokument
{
    /// <summary>Price data of one line: its price and rate on the warehouse document, and the rate, discount and status of its sales document.</summary>
    public class SalePriceParamsDto
    {
        public decimal Price { get; set; }
        public decimal ExchangeRateFromWarehouseDocument { get; set; }
        public decimal? ExchengeRateFromSalesDoc { get; set; }
        public decimal? Discount { get; set; }
        public string SalesDocumentStatus { get; set; }
    }
}
