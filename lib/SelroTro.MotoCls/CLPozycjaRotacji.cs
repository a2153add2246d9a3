namespace SelroTro.MotoCls
{
    /// <summary>Quantity of one article in one rotation period.</summary>
    public class CLPozycjaRotacji
    {
        public int ArtId { get; set; }
        public int NumerOkresu { get; set; }
        public decimal Ilosc { get; set; }
    }
}
