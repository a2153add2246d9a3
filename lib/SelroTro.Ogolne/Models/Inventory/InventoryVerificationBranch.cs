namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>A branch (s_filia) to choose in stocktake verification.</summary>
    public class InventoryVerificationBranch
    {
        public int BranchId { get; set; }
        public string BranchName { get; set; }
    }
}
