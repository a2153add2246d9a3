/*
 * Plain holder for one scan record; the nullable date and consignment flag let a row exist without
 * those values being set.
 */
using System;

namespace SelroTro.MotoCls.HistoriaPozycji
{
    /// <summary>One terminal scan of a line being issued.</summary>
    public class DtoHistoriaSkanowaniaWydania
    {
        public decimal Ilosc { get; set; }
        public DateTime? DataSkanowania { get; set; }
        public bool Zeskanowano { get; set; }
        public string Uzytkownik { get; set; }
        public string NazwaLokalizacji { get; set; }
        public bool? CzyKomis { get; set; }
    }
}
