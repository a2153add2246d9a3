using SelroTro.Ogolne.ValueObjects.Artykuly;

namespace SelroTro.Ogolne.Dto.Magazyn
{
    /// <summary>A WZ line short in stock: what stays on the WZ (IloscPozostala) and what is missing (IloscUsuwana), rebooked as a reservation.</summary>
    public class PozycjaUsuwanaDokumentWz
    {
        public int IdPozycji { get; set; }
        public int DokSpId { get; set; }
        public int DokMagId { get; set; }
        public decimal IloscPozostala { get; set; }
        public decimal IloscUsuwana { get; set; }
        public decimal CenaNetto { get; set; }
        public decimal VatProcent { get; set; }
        public decimal Rabat { get; set; }
        public string Nazwa { get; set; }
        public char SztywnaCena { get; set; } = 'N';
        public char Docelowo { get; set; }
        public NumerCyvedor NumerCyvedor { get; set; }
    }
}
