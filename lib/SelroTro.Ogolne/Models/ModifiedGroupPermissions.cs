namespace SelroTro.Ogolne.Models
{
    /// <summary>
    /// A change of a group's permissions: permission Number added to or removed from group GroupID.
    /// </summary>
    public class ModifiedGroupPermissions
    {
        public enum ActionType
        {
            Add,
            Remove
        }

        public ActionType Action { get; set; }
        public int GroupID { get; set; }
        public int Number { get; set; }
    }
}
