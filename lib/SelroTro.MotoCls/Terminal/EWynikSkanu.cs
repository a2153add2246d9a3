namespace SelroTro.MotoCls.Terminal
{
    /// <summary>Outcome of recording a scan; OK is another name for SUKCES.</summary>
    public enum EWynikSkanu
    {
        SUKCES,
        BLAD,
        BRAK_ILOSCI_NA_LOKALIZACJI_W_SYSTEMIE,
        OK = SUKCES
    }
}
