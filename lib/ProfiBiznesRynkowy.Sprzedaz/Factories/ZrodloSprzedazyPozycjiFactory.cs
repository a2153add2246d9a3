/*
 * Holds a repository and the lock release service, and passes them to a new ZrodloSprzedazyPozycji
 * for each line id, so callers need only the id.
 */
using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
using SelroTro.Ogolne.Abstractions.Sprzedaz;

namespace ProfiBiznesRynkowy.Sprzedaz.Factories
{
    /// <summary>Makes the sale-source handler of one line over the given repository and lock release service.</summary>
    public class ZrodloSprzedazyPozycjiFactory
    {
        private readonly IZrodloSprzedazyPozycjiRepozytorium _repozytorium;
        private readonly ILockReleaseService _lockReleaseService;

        public ZrodloSprzedazyPozycjiFactory(IZrodloSprzedazyPozycjiRepozytorium repozytorium, ILockReleaseService lockReleaseService)
        {
            _repozytorium = repozytorium;
            _lockReleaseService = lockReleaseService;
        }

        public ZrodloSprzedazyPozycji Create(int pozycjaId)
        {
            // Each call builds a new object, and all of them share the two injected dependencies.
            return new ZrodloSprzedazyPozycji(pozycjaId, _repozytorium, _lockReleaseService);
        }
    }
}
