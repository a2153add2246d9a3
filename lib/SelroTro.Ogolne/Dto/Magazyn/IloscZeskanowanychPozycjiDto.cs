namespace SelroTro.Ogolne.Dto.Magazyn
{
    /// <summary>Quantity scanned so far for one WZ line.</summary>
    public class IloscZeskanowanychPozycjiDto
    {
        public int PozId { get; set; }
        public decimal ScannedQuantity { get; set; }
    }
}
