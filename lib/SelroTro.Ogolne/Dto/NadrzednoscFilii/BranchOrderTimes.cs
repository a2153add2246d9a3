using System;

namespace SelroTro.Ogolne.Dto.NadrzednoscFilii
{
    /// <summary>One order cut-off time of a branch.</summary>
    public class BranchOrderTimes
    {
        public int BranchId { get; set; }
        public TimeSpan Time { get; set; }
        public TimeRestrictions RestrictionName { get; set; }
    }
}
