using System;

namespace SelroTro.Ogolne.Prints.WartoscPozycja
{
    /// <summary>Receipt method: the gross line value comes first and VAT is taken out of it.</summary>
    public class ClWartoscPozycjaParagonowa : ClWartoscPozycja
    {
        public ClWartoscPozycjaParagonowa(decimal skonto, char rodzaj, DateTime dataWystawienia, decimal ilosc, decimal procentVat, string oznaczenieVat, DateTime miesiacWZ, decimal cena)
            : base(skonto, rodzaj, dataWystawienia, ilosc, procentVat, oznaczenieVat, miesiacWZ, cena)
        {
            CenaBrutto = Round(CenaNetto * Mnoznik);
            WartoscBrutto = Round(CenaBrutto * ilosc);
            WartoscNetto = Round(WartoscBrutto / Mnoznik);
            WartoscVat = WartoscBrutto - WartoscNetto;
        }
    }
}
