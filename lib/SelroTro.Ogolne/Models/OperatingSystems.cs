namespace SelroTro.Ogolne.Models
{
    /// <summary>Notice shown to users: the end-of-subscription date text, and whether to show it.</summary>
    public class OperatingSystems
    {
        public string EndOfSubscription { get; set; } = string.Empty;
        public bool Message { get; set; }
    }
}
