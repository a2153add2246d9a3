namespace SelroTro.Ogolne.Abstractions.Uprawnienia
{
    /// <summary>Checks the current user's permissions (by action code).</summary>
    public interface IPermissionsChecker
    {
        bool HasPermission(params string[] actionCode);
    }
}
