using System;

namespace SelroTro.Ogolne.Prints.WartoscPozycja
{
    /// <summary>Invoice method: VAT is computed from the net line value.</summary>
    public class ClWartoscPozycjaFakturowa : ClWartoscPozycja
    {
        /// <param name="cenaBrutto">true when <paramref name="cena"/> is a gross price (it is then taken net of VAT first).</param>
        public ClWartoscPozycjaFakturowa(decimal skonto, char rodzaj, DateTime dataWystawienia, decimal ilosc, decimal procentVat, string oznaczenieVat, DateTime miesiacWZ, decimal cena, bool cenaBrutto)
            : base(skonto, rodzaj, dataWystawienia, ilosc, procentVat, oznaczenieVat, miesiacWZ, cena)
        {
            if (cenaBrutto) CenaNetto = Round(CenaNetto / Mnoznik);
            CenaBrutto = Round(CenaNetto * Mnoznik);
            WartoscNetto = Round(CenaNetto * ilosc);
            WartoscVat = Round(WartoscNetto * ProcentVat / 100m);
            WartoscBrutto = WartoscNetto + WartoscVat;
        }
    }
}
