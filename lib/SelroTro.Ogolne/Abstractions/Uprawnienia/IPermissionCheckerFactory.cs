namespace SelroTro.Ogolne.Abstractions.Uprawnienia
{
    /// <summary>Creates a permission checker for one branch.</summary>
    public interface IPermissionCheckerFactory
    {
        IPermissionsChecker Create(int branchId);
    }
}
