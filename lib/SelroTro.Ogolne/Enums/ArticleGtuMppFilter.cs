namespace SelroTro.Ogolne.Enums
{
    /// <summary>Which conditions the GTU/MPP article list applies: none of the MPP filter, or the MPP flag only (GTU conditions dropped).</summary>
    public enum ArticleGtuMppFilter
    {
        None,
        MppOnly,
    }
}
