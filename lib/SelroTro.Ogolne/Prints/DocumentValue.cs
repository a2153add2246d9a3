namespace SelroTro.Ogolne.Prints
{
    /// <summary>Values of one printed line: net unit price, gross retail unit price, gross line value.</summary>
    public class DocumentValue
    {
        public decimal NettoPrice { get; set; }
        public decimal RetailPriceBrutto { get; set; }
        public decimal BruttoValue { get; set; }
    }
}
