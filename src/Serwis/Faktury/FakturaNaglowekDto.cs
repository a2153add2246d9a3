/*
 * Flat header holder with totals, dates, a line count and notes. IdWydruku is the only nullable
 * value-type member, so it alone among the numbers and dates may be absent. Nothing here derives
 * SumaBrutto or SumaDoZaplatyBrutto from the other sums; whoever fills the object sets every
 * value.
 */
using System;

namespace SelroTro.MotoDB.Serwis.Faktury
{
    public class FakturaNaglowekDto
    {
        public int      FakturaId        { get; set; }
        public string   Numer            { get; set; }
        public DateTime DataWystawienia  { get; set; }
        public DateTime TerminPlatnosci  { get; set; }
        public decimal SumaNetto         { get; set; }
        public decimal SumaVat           { get; set; }
        public decimal SumaBrutto        { get; set; }
        public decimal SumaDoZaplatyBrutto { get; set; }
        public string Uwagi              { get; set; }
        public int IlePozycji            { get; set; }
        public int? IdWydruku            { get; set; }
    }
}
