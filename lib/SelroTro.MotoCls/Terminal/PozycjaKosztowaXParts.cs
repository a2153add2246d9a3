namespace SelroTro.MotoCls.Terminal
{
    /// <summary>An extra cost line of a MultiParts order; RodzajKosztu picks the cost article (artykul_koszt.rodzaj).</summary>
    public class PozycjaKosztowaXParts
    {
        public int RodzajKosztu { get; set; }
        public string Nazwa { get; set; }
        public decimal Cena { get; set; }
        public bool CzyBrutto { get; set; }
        public decimal Ilosc { get; set; }
    }
}
