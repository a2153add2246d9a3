namespace SelroTro.MotoCls.Models.KsztaltowanieCeny
{
    /// <summary>Row of grupa_rabatowa_widelki (discount range of a tree position).</summary>
    public class DiscountRangeDTO
    {
        public int Id { get; set; }
        public string Data { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public System.DateTime LastModified { get; set; }
    }
}
