/*
 * Totals the document's lines by VAT rate: each rate's net is summed, its VAT is computed by the
 * chosen rounding method, and for a correction the before-correction figures are subtracted.
 * Results go into the six public dictionaries, keyed by rate. WykonajObliczenia clears them first,
 * so it can be called again after the lines change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.Ogolne;

namespace SelroTro.Obliczenia
{
    /// <summary>
    /// Totals of a sales document per VAT rate, in the document's currency and in PLN (at the document's rate).
    /// For a correction the totals are the change: the lines after less the lines before.
    /// </summary>
    public class CLObliczenia
    {
        readonly Dictionary<int, CLPozycjaObl> _pozycje;
        readonly decimal _kurs;
        readonly bool _korekta;
        readonly PrzeliczanieDok _sposob;
        readonly bool _zaokraglajPln;

        public Dictionary<decimal, decimal> WartoscDlaStawki_Netto { get; } = new Dictionary<decimal, decimal>();
        public Dictionary<decimal, decimal> WartoscDlaStawki_Vat { get; } = new Dictionary<decimal, decimal>();
        public Dictionary<decimal, decimal> WartoscDlaStawki_Brutto { get; } = new Dictionary<decimal, decimal>();
        public Dictionary<decimal, decimal> WartoscDlaStawki_NettoPLN { get; } = new Dictionary<decimal, decimal>();
        public Dictionary<decimal, decimal> WartoscDlaStawki_VatPLN { get; } = new Dictionary<decimal, decimal>();
        public Dictionary<decimal, decimal> WartoscDlaStawki_BruttoPLN { get; } = new Dictionary<decimal, decimal>();

        /// <param name="zaokraglajPln">PLN values rounded to grosze (else kept exact).</param>
        public CLObliczenia(Dictionary<int, CLPozycjaObl> pozycje, decimal kurs, bool korekta, PrzeliczanieDok sposob, bool zaokraglajPln)
        {
            // A zero rate is taken as 1, so the PLN values then equal the currency values.
            _pozycje = pozycje; _kurs = kurs == 0 ? 1 : kurs; _korekta = korekta; _sposob = sposob; _zaokraglajPln = zaokraglajPln;
        }

        /// <summary>
        /// Midpoints round away from zero: 2.345 becomes 2.35 and -2.345 becomes -2.35.
        /// </summary>
        public static decimal Zaokraglij(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

        public void WykonajObliczenia()
        {
            foreach (var d in new[] { WartoscDlaStawki_Netto, WartoscDlaStawki_Vat, WartoscDlaStawki_Brutto,
                WartoscDlaStawki_NettoPLN, WartoscDlaStawki_VatPLN, WartoscDlaStawki_BruttoPLN })
                d.Clear();
            foreach (var grupa in _pozycje.Values.GroupBy(p => p.ProcentVat).OrderBy(g => g.Key))
            {
                decimal stawka = grupa.Key;
                decimal netto = grupa.Sum(p => p.WartoscNettoSkonto), vat = Vat(grupa.Select(p => p.WartoscNettoSkonto), stawka);
                // VAT is computed separately for the lines after and the lines before, then
                // subtracted, so each side is rounded on its own.
                if (_korekta)
                {
                    netto -= grupa.Sum(p => p.WartoscNettoPrzedKorektaSkonto);
                    vat -= Vat(grupa.Select(p => p.WartoscNettoPrzedKorektaSkonto), stawka);
                }
                WartoscDlaStawki_Netto[stawka] = netto;
                WartoscDlaStawki_Vat[stawka] = vat;
                WartoscDlaStawki_Brutto[stawka] = netto + vat;
                // Brutto PLN is the sum of the already converted net and VAT, not brutto times the
                // rate.
                decimal nettoPln = Pln(netto), vatPln = Pln(vat);
                WartoscDlaStawki_NettoPLN[stawka] = nettoPln;
                WartoscDlaStawki_VatPLN[stawka] = vatPln;
                WartoscDlaStawki_BruttoPLN[stawka] = nettoPln + vatPln;
            }
        }

        /// <summary>
        /// OdSumyNetto rounds once on the summed net; any other method rounds each line first. Two
        /// lines of 0.10 at 23 give 0.05 from the sum, but 0.02 + 0.02 = 0.04 per line.
        /// </summary>
        decimal Vat(IEnumerable<decimal> wartosciNetto, decimal stawka) =>
            _sposob == PrzeliczanieDok.OdSumyNetto
                ? Zaokraglij(wartosciNetto.Sum() * stawka / 100m)
                : wartosciNetto.Sum(w => Zaokraglij(w * stawka / 100m));

        /// <summary>
        /// Without rounding, PLN values keep full decimal precision.
        /// </summary>
        decimal Pln(decimal v) => _zaokraglajPln ? Zaokraglij(v * _kurs) : v * _kurs;
    }
}
