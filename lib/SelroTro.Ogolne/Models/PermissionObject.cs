namespace SelroTro.Ogolne.Models
{
    /// <summary>
    /// A permission of one user on one branch, from the user's group ('G') or set for the user ('U').
    /// AddedType: 1 from the group, 2 from the user's rows, 3 a group grant the user's row overrides.
    /// </summary>
    public class PermissionObject
    {
        public int GroupId { get; set; }
        public int PermNumber { get; set; }
        public char PermissionType { get; set; }
        public string Code { get; set; }
        public int Branch { get; set; }
        public int UserId { get; set; }
        public bool Visible { get; set; }
        public int AddedType { get; set; }
        public bool Checked { get; set; }
    }
}
