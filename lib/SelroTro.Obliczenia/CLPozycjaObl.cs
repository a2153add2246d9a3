namespace SelroTro.Obliczenia
{
    /// <summary>
    /// One document line for CLObliczenia: net price, quantity and VAT rate (and, on a correction, the price and
    /// quantity before it), with the document's discount (skonto, in percent) applied to the net price.
    /// </summary>
    public class CLPozycjaObl
    {
        public decimal CenaNetto { get; }
        public decimal Ilosc { get; }
        public decimal ProcentVat { get; }
        public string Rodzaj { get; }
        public decimal CenaNettoPrzedKorekta { get; }
        public decimal IloscPrzedKorekta { get; }
        public decimal Skonto { get; }
        /// <summary>The line takes no discount (its price stays as given).</summary>
        public bool BezSkonta { get; }
        /// <summary>The prices are gross (VAT included); the net price is worked out from them.</summary>
        public bool CenaBrutto { get; }

        public CLPozycjaObl(decimal cenaNetto, decimal ilosc, decimal procentVat, string rodzaj, decimal cenaNettoPrzed,
            decimal iloscPrzed, decimal skonto, bool bezSkonta, bool cenaBrutto)
        {
            CenaNetto = cenaNetto; Ilosc = ilosc; ProcentVat = procentVat; Rodzaj = rodzaj;
            CenaNettoPrzedKorekta = cenaNettoPrzed; IloscPrzedKorekta = iloscPrzed; Skonto = skonto;
            BezSkonta = bezSkonta; CenaBrutto = cenaBrutto;
        }

        /// <summary>Net unit price after the discount, rounded to grosze.</summary>
        public decimal CenaNettoSkonto => CenaPoSkoncie(CenaNetto);
        public decimal WartoscNettoSkonto => CLObliczenia.Zaokraglij(CenaNettoSkonto * Ilosc);
        public decimal CenaNettoPrzedKorektaSkonto => CenaPoSkoncie(CenaNettoPrzedKorekta);
        public decimal WartoscNettoPrzedKorektaSkonto => CLObliczenia.Zaokraglij(CenaNettoPrzedKorektaSkonto * IloscPrzedKorekta);

        decimal CenaPoSkoncie(decimal cena)
        {
            if (CenaBrutto)
                cena = cena * 100m / (100m + ProcentVat);
            if (!BezSkonta && Skonto != 0)
                cena = cena * (100m - Skonto) / 100m;
            return CLObliczenia.Zaokraglij(cena);
        }
    }
}
