namespace SelroTro.Ogolne.Dto.KsztaltowanieCeny
{
    /// <summary>Top-level discount group (grupa_rabatowa row without a parent).</summary>
    public class DiscountGroupDTO
    {
        public int ID { get; set; }
        public string GroupName { get; set; }
        public decimal DefaultValue { get; set; }
        public bool CzyNowa { get; set; }
    }
}
