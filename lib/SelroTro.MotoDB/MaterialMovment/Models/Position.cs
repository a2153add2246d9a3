namespace SelroTro.MotoDB.MaterialMovment.Models
{
    /// <summary>A line of a transfer receipt draft; the shortage is what was not delivered.</summary>
    public class Position
    {
        public int ArtId { get; set; }
        public int PozID { get; set; }
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
        public string Nazwa { get; set; }
        public decimal Ilosc { get; set; }
        public decimal IloscWdostawie { get; set; }
        public decimal Cena { get; set; }
        public decimal IloscBrakow => Ilosc - IloscWdostawie > 0 ? Ilosc - IloscWdostawie : 0;
    }
}
