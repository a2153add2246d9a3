/*
 * Edits one position of type T, with the rows chosen by a where-statement object, and returns a
 * bool.
 */
namespace SelroTro.Ogolne.Abstractions
{
    public interface IEditContractorDiscout<T>
    {
        bool Edit(T position, object whereStatement);
    }
}
