namespace SelroTro.Ogolne.Consts
{
    /// <summary>Country kind of a contractor (kontrahent.rodzaj_kraj).</summary>
    public enum ContractorType
    {
        Krajowy = 'K',
        Unijny = 'U',
        Nieunijny = 'N',
    }
}
