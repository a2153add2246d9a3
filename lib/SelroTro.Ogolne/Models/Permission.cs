namespace SelroTro.Ogolne.Models
{
    /// <summary>
    /// A permission from the dictionary u_s_uprawnienie.
    /// </summary>
    public class Permission
    {
        public int Number { get; set; }
        public string Description { get; set; }
        public string Identifier { get; set; }
        public string Code { get; set; }
    }
}
