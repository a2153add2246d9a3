namespace SelroTro.MotoCls.Terminal
{
    /// <summary>A storage location as the terminal shows it, with the article's quantity there.</summary>
    public class ClLokalizacja
    {
        public int LokalizacjaId { get; set; }
        public decimal StanCalkowity { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public int Kolejnosc { get; set; }
        public bool Lada { get; set; }
        public bool Domyslna { get; set; }
        public bool Komis { get; set; }
        public bool KomisTemp { get; set; }
    }
}
