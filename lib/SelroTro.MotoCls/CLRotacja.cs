using System;

namespace SelroTro.MotoCls
{
    /// <summary>
    /// Stock rotation of one article: sales in three consecutive periods of the same length, returns,
    /// lost sales, stock figures and the reorder quantity worked out from them.
    /// </summary>
    public class CLRotacja
    {
        public int ArtId { get; set; }
        public string Prefiks { get; set; } = "";
        public string Indeks { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public string Rotacja { get; set; } = "";
        public decimal CenaZakupu { get; set; }
        public decimal CenaBazowa { get; set; }
        public int NrWalutyBazowej { get; set; }
        public decimal StanMagazynu { get; set; }
        public decimal StanMinimalny { get; set; }
        public decimal StanZamowiony { get; set; }
        public decimal StanPzD { get; set; }
        public decimal IloscWOpakowaniu { get; set; }
        public decimal IloscWPalecie { get; set; }
        public decimal Okres1 { get; set; }
        public decimal Okres2 { get; set; }
        public decimal Okres3 { get; set; }
        public decimal Zwroty1 { get; set; }
        public decimal Zwroty2 { get; set; }
        public decimal Zwroty3 { get; set; }
        public decimal SprzedazUtracona { get; set; }
        public DateTime DataOstatniejPZ { get; set; }

        /// <summary>Average sale a day over the three periods (returns taken off).</summary>
        public decimal SredniaDzienna { get; private set; }
        /// <summary>Stock needed to cover the delivery time plus the safety stock.</summary>
        public decimal Zapotrzebowanie { get; private set; }
        /// <summary>Quantity to order, rounded up to whole packages; never negative.</summary>
        public decimal IloscDoZamowienia { get; private set; }

        /// <param name="okres">Length of one period in days.</param>
        /// <param name="dostawa">Delivery time in days.</param>
        /// <param name="zapas">Safety stock in days.</param>
        public void PrzeliczRotacje(int okres, int dostawa, int zapas)
        {
            decimal sprzedaz = Okres1 + Okres2 + Okres3 - (Zwroty1 + Zwroty2 + Zwroty3);
            if (sprzedaz < 0) sprzedaz = 0;
            SredniaDzienna = okres > 0 ? Math.Round(sprzedaz / (3m * okres), 4) : 0;
            Zapotrzebowanie = Math.Max(SredniaDzienna * (dostawa + zapas), StanMinimalny);
            decimal brak = Zapotrzebowanie - (StanMagazynu + StanZamowiony + StanPzD);
            if (brak <= 0)
            {
                IloscDoZamowienia = 0;
                return;
            }
            decimal opakowanie = IloscWOpakowaniu > 0 ? IloscWOpakowaniu : 1;
            IloscDoZamowienia = Math.Ceiling(brak / opakowanie) * opakowanie;
        }
    }
}
