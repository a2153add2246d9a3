namespace SelroTro.MotoCls.Terminal
{
    /// <summary>A delivery line (or lines of one article) still to be put away.</summary>
    public class ClDokumentPzDPozycja
    {
        public int Id { get; set; }
        public int ArtId { get; set; }
        public int MagId { get; set; }
        public int DokspId { get; set; }
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
        public decimal IloscDostawy { get; set; }
        public decimal IloscZeskanowana { get; set; }
        public decimal IloscDoZebrania { get; set; }
    }
}
