namespace SelroTro.Ogolne
{
    /// <summary>
    /// How a document's VAT is worked out (dokument_sp.sposob_przelicz): 'F' = from the net total of each rate
    /// over the whole document (1), otherwise as the sum of the VAT of each line (2).
    /// </summary>
    public enum PrzeliczanieDok
    {
        OdSumyNetto = 1,
        OdPozycji = 2
    }
}
