/*
 * Returns the head-office branch (centrala) as a FiliaDto, and takes no argument to choose it.
 */
using SelroTro.Ogolne.Dto.Slowniki;
namespace SelroTro.Ogolne.Abstractions.Slowniki
{
    public interface IFiliaRepozytorium
    {
        FiliaDto ZwrocCentrale();
    }
}
