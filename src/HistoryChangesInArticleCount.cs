/*
 * Record of one change in an article's stock quantity in a warehouse: the user who made it, the
 * location and default location with their names, the old and new quantity, and the entry time.
 */
using System;

namespace SelroTro.MotoDB
{
    public class HistoryChangesInArticleCount
    {
        public string PrefiksIndeks { get; set; }
        public int MagId { get; set; }
        public int UzytkownikId { get; set; }
        public string UzytkownikNazwa { get; set; }
        public int LokalizacjaId { get; set; }
        public string NazwaLokalizacji { get; set; }
        /// <summary>
        /// Nullable, so an entry can exist without a previous quantity.
        /// </summary>
        public decimal? PoprzedniaIlosc { get; set; }
        public decimal NowaIlosc { get; set; }
        public int DomyslnaLokalizacja { get; set; }
        public string NazwaDomyslnejLokalizacji { get; set; }
        public DateTime DataWpisu { get; set; }
    }
}
