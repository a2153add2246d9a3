namespace SelroTro.MotoDB
{
    /// <summary>
    /// Time of a stock report: the live stock (magazyn) or the snapshot at the beginning of the day
    /// (stany_magazynowe). The columns name the live mode Current, the generators CurrentTime.
    /// </summary>
    public enum TimeStockReport
    {
        CurrentTime,
        BeginningOfDay,
        Current = CurrentTime
    }
}
