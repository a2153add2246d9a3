namespace SelroTro.MotoCls.Uprawnienia
{
    /// <summary>
    /// One permission of a user: Rodzaj "P" from the user's profile, "D" granted to the user directly (per branch).
    /// </summary>
    public class DcUprawnienie
    {
        public string Rodzaj { get; set; }
        public int NrUprawnienia { get; set; }
        public int FiliaId { get; set; }
    }
}
