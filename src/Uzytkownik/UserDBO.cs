using SelroTro.Ogolne.Abstractions.Uzytkownik;

namespace SelroTro.MotoDB.Uzytkownik
{
    /// <summary>
    /// Klasa DBO użytkownika.(Temporary object for Dapper).
    /// </summary>
    public class UserDBO
    {
        
        /// <summary>
        /// Ustawia id użytkownika.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Ustawia nazwisko i imie użytkownika.
        /// </summary>
        public string SurnameAndName { get; set; }

    }
}
