namespace SelroTro.MotoDB
{
    /// <summary>Price conversion of a sale document (dokument_sp.sposob_przelicz): values summed from nets ('F') or from grosses ('G').</summary>
    public enum SVOBorygTyp
    {
        NETTO = 'F',
        BRUTTO = 'G',
    }
}
