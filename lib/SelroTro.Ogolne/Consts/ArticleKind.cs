namespace SelroTro.Ogolne.Consts
{
    /// <summary>One-letter article kinds (artykul.rodzaj).</summary>
    public enum ArticleKind
    {
        TOWAR = 'T',
        USLUGA = 'U',
        TypTowar = 'T',
        TypUslugaFiz = 'U',
        // regeneration cores ("regeneracja ma rodzaj K")
        Regaly = 'K',
        TypSkladak = 'K',
        TypOpusSkonsolid = 'R',
        TypUslugaSkonsolid = 'Z',
        // the two own-brand kinds the daily sales figures report apart
        SelroTro = 'R',
        SelroTroCertyfikowane = 'Z',
    }
}
