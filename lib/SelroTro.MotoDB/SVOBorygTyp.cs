namespace SelroTro.MotoDB
{
    /// <summary>Price conversion of a sale document (dokument_sp.sposob_przelicz): values summed from nets ('F') or from grosses ('G'), as PricesConversionMethodForSaleDocument.</summary>
    public enum SVOBorygTyp
    {
        NETTO = (int)global::SelroTro.Ogolne.Consts.PricesConversionMethodForSaleDocument.NetsWithHighestRounding,
        BRUTTO = (int)global::SelroTro.Ogolne.Consts.PricesConversionMethodForSaleDocument.Grosses,
    }
}
