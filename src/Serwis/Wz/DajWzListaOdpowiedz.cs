namespace SelroTro.MotoDB.Serwis.Wz
{
    /// <summary>
    /// IloscWz is the total match count, so it can be larger than the number of headers in ListaWz.
    /// </summary>
    public class DajWzListaOdpowiedz : BazowaOdpowiedz
    {
        /// <summary>
        /// Całkowita liczba dokumentów spełniających kryteria
        /// </summary>
        public int IloscWz { get; set; }

        /// <summary>
        /// Tablica z nagłówkami WZ spełniającymi kryteria
        /// </summary>
        public WzNaglowekDto[] ListaWz { get; set; }
    }
}
