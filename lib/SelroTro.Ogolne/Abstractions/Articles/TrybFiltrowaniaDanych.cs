namespace SelroTro.Ogolne.Abstractions.Articles
{
    /// <summary>How the article list search text is matched; Brak = no search filter, Wszystkie = any number source.</summary>
    public enum TrybFiltrowaniaDanych
    {
        Brak,
        FTS,
        OEM_ORG,
        Despatch,
        OEM,
        KodKreskowy,
        TecDoc,
        Wszystkie
    }
}
