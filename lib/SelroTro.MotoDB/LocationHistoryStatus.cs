namespace SelroTro.MotoDB
{
    /// <summary>Kind of a location count history entry: stored as "AA" (Default) or "ZB" (reported missing by terminal).</summary>
    public enum LocationHistoryStatus
    {
        Default,
        ReportMissingByTerminal
    }
}
