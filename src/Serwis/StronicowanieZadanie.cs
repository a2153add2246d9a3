namespace SelroTro.MotoDB.Serwis
{
    /// <summary>
    /// Podstawowa klasa żądania wymagająca paginacji
    /// </summary>
    public class StronicowanieZadanie : UwierzytelnienieZadanie
    {
        /// <summary>
        /// Maksymalna liczba zwracanych obiektów
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Przesunięcie względem ostatniego żądania
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Nazwa pola, względem którego następuje sortowanie
        /// </summary>
        public string SortNazwa { get; set; }

        /// <summary>
        /// Kierunek sortowania: ASC/DESC
        /// </summary>
        public string SortKierunek { get; set; }
    }
}
