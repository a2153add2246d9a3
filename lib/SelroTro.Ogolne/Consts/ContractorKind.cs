namespace SelroTro.Ogolne.Consts
{
    /// <summary>Programme membership of a contractor (kontrahent.profiauto 'T'/'N'); All applies no filter.</summary>
    public enum ContractorKind
    {
        All = 0,
        Member = 'T',
        NotMember = 'N',
    }
}
