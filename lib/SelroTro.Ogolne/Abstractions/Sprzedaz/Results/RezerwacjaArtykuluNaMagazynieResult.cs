namespace SelroTro.Ogolne.Abstractions.Sprzedaz.Results
{
    /// <summary>What a reservation got: the reserved quantity, its line and the line of the part left waiting (0 if none).</summary>
    public class RezerwacjaArtykuluNaMagazynieResult
    {
        public decimal PozycjaIlosc { get; set; }
        public int PozycjaId { get; set; }
        public int PozycjaOczekujacaId { get; set; }
    }
}
