namespace SelroTro.Ogolne.Dto.Sprzedaz
{
    /// <summary>Net unit price and quantity of a line after its corrections.</summary>
    public class EntryPriceAndQuantityDto
    {
        public decimal NetUnitPrice { get; set; }
        public decimal Quantity { get; set; }
    }
}
