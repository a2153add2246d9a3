namespace SelroTro.Ogolne.Abstractions.Uzytkownik
{
    /// <summary>Gives the id of the user working in the application.</summary>
    public interface ICurrentUserProvider
    {
        int CurrentUserId { get; }
    }
}
