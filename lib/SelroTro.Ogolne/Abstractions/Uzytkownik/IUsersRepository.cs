using System.Collections.Generic;

namespace SelroTro.Ogolne.Abstractions.Uzytkownik
{
    /// <summary>Users of a branch as id -> surname and name.</summary>
    public interface IUsersRepository
    {
        Dictionary<int, string> ZwrocUzytkownikow(int filiaId);

        Dictionary<int, string> ZwrocUzytkownikowNaDokumentachWzOrazSpDlaFilii(int filiaId);
    }
}
