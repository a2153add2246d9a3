using SelroTro.Ogolne.ValueObjects.Artykuly;

namespace SelroTro.Ogolne.Dto.Magazyn
{
    /// <summary>An order line to reserve, and after the reservation the reserved quantity and line ids.</summary>
    public class PozycjaRezerwacjiDto
    {
        public PozycjaRezerwacjiDto() { }

        /// <summary>The missing part of a WZ line, to be reserved again at the same price.</summary>
        public PozycjaRezerwacjiDto(PozycjaUsuwanaDokumentWz pozycja)
        {
            CenaNetto = pozycja.CenaNetto;
            Ilosc = pozycja.IloscUsuwana;
            Nazwa = pozycja.Nazwa;
            Rabat = pozycja.Rabat;
            NumerCyvedor = pozycja.NumerCyvedor;
        }

        public decimal CenaNetto { get; set; }
        public decimal Ilosc { get; set; }
        public string Nazwa { get; set; }
        public decimal Rabat { get; set; }
        public NumerCyvedor NumerCyvedor { get; set; }
        public decimal IloscZarezerwowana { get; set; }
        public int PozycjaId { get; set; }
        public int PozycjaOczekujacaId { get; set; }
    }
}
