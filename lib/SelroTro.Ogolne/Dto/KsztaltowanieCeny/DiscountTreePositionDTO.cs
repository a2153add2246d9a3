namespace SelroTro.Ogolne.Dto.KsztaltowanieCeny
{
    /// <summary>Position in the price-shaping tree; 0 means the level is not set.</summary>
    public class DiscountTreePositionDTO
    {
        public int DiscountGroup { get; set; }
        public int SubGroup { get; set; }
        public int Rotation { get; set; }
        public int PriceIntervals { get; set; }
    }
}
