/*
 * Carries one goods-issue line to the picking terminal: the article and its codes, the warehouse
 * and line ids, the quantities on the document, scanned and still to pick, and the stock at the
 * location.
 */
namespace SelroTro.MotoCls.Terminal
{
    /// <summary>A goods-issue line that can be picked at a location.</summary>
    public class ClDokumentWzPozycja
    {
        public int ArtId { get; set; }
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
        public string Nazwa { get; set; }
        public decimal IloscNaWz { get; set; }
        public decimal IloscZeskanowana { get; set; }
        public decimal IloscDoZebrania { get; set; }
        public int MagId { get; set; }
        public int PozId { get; set; }
        public decimal StanNaLokalizacji { get; set; }
    }
}
