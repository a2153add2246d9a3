namespace SelroTro.Ogolne.Exceptions
{
    /// <summary>No branch is marked as head office (s_filia.centrala = 'T').</summary>
    public class MainBranchNotConfiguredException : System.Exception
    {
        public MainBranchNotConfiguredException()
            : base("Brak zdefiniowanej Centrali. Proszę zdefiniować Centralę w Słowniki > Filie")
        {
        }
    }
}
