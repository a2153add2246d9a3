namespace SelroTro.MotoCls.Terminal
{
    /// <summary>A location that can serve lines of a goods-issue document, with the stock on it.</summary>
    public class ClLokalizacjaZagregowanaWz
    {
        public int LokalizacjaId { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public bool Lada { get; set; }
        public int Kolejnosc { get; set; }
        public bool Komis { get; set; }
        public decimal IloscDoZebrania { get; set; }
    }
}
