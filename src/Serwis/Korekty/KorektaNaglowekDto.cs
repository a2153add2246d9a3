/*
 * Flat header holder sharing the sums, dates, notes and line count of FakturaNaglowekDto. It adds
 * NumerKorygowanej and TytulKorekty and has no TerminPlatnosci, SumaDoZaplatyBrutto or IdWydruku.
 */
using System;

namespace SelroTro.MotoDB.Serwis.Korekty
{
    public class KorektaNaglowekDto
    {
        public int KorektaId { get; set; }
        public string Numer { get; set; }
        public string NumerKorygowanej { get; set; }
        public DateTime DataWystawienia { get; set; }
        public decimal SumaNetto { get; set; }
        public decimal SumaVat { get; set; }
        public decimal SumaBrutto { get; set; }
        public string TytulKorekty { get; set; }
        public string Uwagi { get; set; }
        public int IlePozycji { get; set; }
    }
}
