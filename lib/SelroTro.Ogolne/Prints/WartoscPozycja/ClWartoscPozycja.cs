/*
 * Abstract base for the values of one line. The constructor stores the line data, zeroes the
 * discount for article kind 'K', and sets CenaNetto to the price less that discount. The derived
 * classes then fill in the gross price and the line values using Mnoznik.
 */
using System;

namespace SelroTro.Ogolne.Prints.WartoscPozycja
{
    /// <summary>
    /// Values of one line of a sales document. The document discount (skonto, percent) applies to
    /// every article kind except 'K'. Money is rounded to 0.01.
    /// </summary>
    public abstract class ClWartoscPozycja
    {
        protected ClWartoscPozycja(decimal skonto, char rodzaj, DateTime dataWystawienia, decimal ilosc, decimal procentVat, string oznaczenieVat, DateTime miesiacWZ, decimal cena)
        {
            Ilosc = ilosc;
            ProcentVat = procentVat;
            OznaczenieVat = oznaczenieVat;
            DataWystawienia = dataWystawienia;
            MiesiacWZ = miesiacWZ;
            Skonto = rodzaj == 'K' ? 0 : skonto;
            // For example, cena 10.00 with skonto 15 gives 8.50. For kind 'K' the price stays
            // 10.00.
            CenaNetto = Round(cena * (1 - Skonto / 100m));
        }

        public decimal Ilosc { get; }
        public decimal ProcentVat { get; }
        public string OznaczenieVat { get; }
        public DateTime DataWystawienia { get; }
        public DateTime MiesiacWZ { get; }
        public decimal Skonto { get; }
        /// <summary>
        /// The protected setter lets a derived class overwrite this price; the invoice variant does
        /// so for a gross input price.
        /// </summary>
        public decimal CenaNetto { get; protected set; }
        public decimal CenaBrutto { get; protected set; }
        public decimal WartoscNetto { get; protected set; }
        public decimal WartoscVat { get; protected set; }
        public decimal WartoscBrutto { get; protected set; }

        /// <summary>
        /// VAT multiplier: a 23 percent rate gives 1.23.
        /// </summary>
        protected decimal Mnoznik => 1 + ProcentVat / 100m;

        protected static decimal Round(decimal value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }
    }
}
