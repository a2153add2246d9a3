namespace OptiSync
{
    /// <summary>How a corrected line changed.</summary>
    public enum CorrectionType
    {
        CENA_BEZ_ZMIANY_ILOSCI = 1,
        ZWIEKSZENIE_ILOSCI_MIN_ZEROWA = 2,
        ZMNIEJSZENIE_ILOSCI = 3,
    }
}
