/*
 * Record of one move of an article between locations in a warehouse: the user, the previous and
 * new location ids and names, the entry time and a status.
 */
using System;

namespace SelroTro.MotoDB
{
    public class HistoryofArticleLocalization
    {
        public string PrefiksIndeks { get; set; }
        public int UzytkownikId { get; set; }
        public int MagId { get; set; }
        public string UzytkownikNazwa { get; set; }
        public int PoprzedniaLokalizacjaId { get; set; }
        public string NazwaPoprzedniejLokalizacji { get; set; }
        public int NowaLokalizacjaId { get; set; }
        public string NazwaNowejLokalizacji { get; set; }
        public DateTime DataWpisu { get; set; }
        public LocationHistoryStatus Status { get; set; }
    }
}
