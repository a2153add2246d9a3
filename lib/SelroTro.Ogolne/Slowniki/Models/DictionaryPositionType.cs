namespace SelroTro.Ogolne.Slowniki.Models
{
    /// <summary>
    /// Level of the price-shaping tree an entry stands on. The English names are the same levels
    /// as the Polish ones (subgroup, rotation = other categories, price interval = price fields).
    /// </summary>
    public enum DictionaryPositionType
    {
        Grupa,
        Podgrupa,
        InneKategorie,
        PolaCenowe,
        SubGroup = Podgrupa,
        Rotation = InneKategorie,
        PriceInterval = PolaCenowe
    }
}
