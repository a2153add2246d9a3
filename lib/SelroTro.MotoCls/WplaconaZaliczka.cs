/*
 * Holds one recorded prepayment: its id, the line it belongs to when there is one, the amount, the
 * user who recorded it and when, and the contractor and article.
 */
using System;

namespace SelroTro.MotoCls
{
    /// <summary>A customer prepayment made for a line (zaliczka).</summary>
    public class WplaconaZaliczka
    {
        public int ID { get; set; }
        public int? PozycjaId { get; set; }
        public decimal Wartosc { get; set; }
        public int UzytkownikId { get; set; }
        public DateTime DataUtworzenia { get; set; }
        public int KontrahentId { get; set; }
        public int ArtykulId { get; set; }
        public string Artykul { get; set; }
    }
}
