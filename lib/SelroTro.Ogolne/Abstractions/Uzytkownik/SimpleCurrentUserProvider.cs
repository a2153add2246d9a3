namespace SelroTro.Ogolne.Abstractions.Uzytkownik
{
    /// <summary>Holds the id of the user given by the caller.</summary>
    public class SimpleCurrentUserProvider : ICurrentUserProvider
    {
        public SimpleCurrentUserProvider() { }

        public SimpleCurrentUserProvider(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public int CurrentUserId { get; set; }
    }
}
