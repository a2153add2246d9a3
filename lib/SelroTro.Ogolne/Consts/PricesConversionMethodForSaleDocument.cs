namespace SelroTro.Ogolne.Consts
{
    /// <summary>How a sale document converts its prices (dokument_sp.sposob_przelicz): from nets ('F') or from grosses ('G').</summary>
    public enum PricesConversionMethodForSaleDocument
    {
        NetsWithHighestRounding = 'F',
        Grosses = 'G',
    }
}
