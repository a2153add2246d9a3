namespace SelroTro.Ogolne
{
    /// <summary>Kind of an entry in the operations log (SVLog.ZapiszLogOper).</summary>
    public enum RodzajLogOp
    {
        INFORMACJA
    }
}
