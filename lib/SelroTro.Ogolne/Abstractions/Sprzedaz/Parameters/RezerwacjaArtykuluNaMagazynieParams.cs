/*
 * The caller fills these values and passes them to
 * IRezerwacjaRepozytorium.RezerwacjaArtykuluNaMagazynie.
 */
namespace SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters
{
    /// <summary>One article to reserve on a reservation document.</summary>
    public class RezerwacjaArtykuluNaMagazynieParams
    {
        public int ArtykulId { get; set; }
        public int FiliaId { get; set; }
        public int KontrahentId { get; set; }
        public decimal Ilosc { get; set; }
        public decimal CenaNetto { get; set; }
        /// <summary>
        /// Holds the same net price as CenaNetto, expressed in the default currency.
        /// </summary>
        public decimal CenaNettoWalutaDomyslna { get; set; }
        /// <summary>
        /// The reservation document the line goes on, for example the id that UtworzNowaRezerwacje
        /// returns, so that call comes first.
        /// </summary>
        public int RezerwacjaId { get; set; }
        public int NrMagazynu { get; set; }
        public int NrWalutyRezerwacji { get; set; }
        public decimal Rabat { get; set; }
        public int UzytkownikId { get; set; }
        public string NazwaArtykulu { get; set; }
        public RezerwacjaDocelowyTypDokumentu DocelowyTypDokumentuSprzedazy { get; set; }
    }
}
