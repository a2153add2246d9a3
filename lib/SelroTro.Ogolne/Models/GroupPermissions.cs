namespace SelroTro.Ogolne.Models
{
    /// <summary>
    /// A permission granted to a user group (profile), u_uprawnienie_profil.
    /// </summary>
    public class GroupPermissions
    {
        public int GroupID { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
    }
}
