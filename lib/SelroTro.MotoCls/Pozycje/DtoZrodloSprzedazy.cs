/*
 * Flat row for one receipt that a sold line took its quantity from. It holds the receipt number,
 * the supplier invoice number, the price, the quantity taken and the article details. It has no
 * logic.
 */
using System;

namespace SelroTro.MotoCls.Pozycje
{
    /// <summary>One goods-receipt source of a sold line: receipt document, quantity taken and the article.</summary>
    public class DtoZrodloSprzedazy
    {
        public string Numer { get; set; }
        public string NrFaktDostawcy { get; set; }
        public decimal Cena { get; set; }
        public string Nazwa { get; set; }
        public string ZmienionaNazwa { get; set; }
        public DateTime Data_wystawienia { get; set; }
        public decimal Ilosc { get; set; }
        public string Indeks { get; set; }
        public string Prefiks { get; set; }
        public decimal Kurs { get; set; }
        public int PozzrId { get; set; }
        public int PzId { get; set; }
        public string KontrSkrot { get; set; }
        public string Artykul { get; set; }
    }
}
