namespace SelroTro.MotoCls
{
    /// <summary>A returned quantity of an article and the returns location it was booked on.</summary>
    public class LokalizacjaZwroty
    {
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
        public decimal Ilosc { get; set; }
        public string NazwaLokalizacji { get; set; }

        public LokalizacjaZwroty() { }

        public LokalizacjaZwroty(string prefiks, string indeks, decimal ilosc, string nazwaLokalizacji)
        {
            Prefiks = prefiks;
            Indeks = indeks;
            Ilosc = ilosc;
            NazwaLokalizacji = nazwaLokalizacji;
        }
    }
}
