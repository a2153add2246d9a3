namespace SelroTro.Ogolne.Consts
{
    /// <summary>dokument_sp.tytul_korekty_id: what a correction changes.</summary>
    public enum CorrectionTitleType
    {
        KOREKTA_ILOSCI = 1,
        KOREKTA_CENY = 2,
    }
}
