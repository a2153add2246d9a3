namespace SelroTro.Ogolne.Dto.NadrzednoscFilii
{
    /// <summary>Which order cut-off time of a branch a time stands for.</summary>
    public enum TimeRestrictions
    {
        weekday_from,
        weekday_to,
        weekend_from,
        weekend_to,
    }
}
