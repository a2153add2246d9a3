using SelroTro.Ogolne.Abstractions.Depot;

namespace DalraRo.DepotReleases.Factories
{
    /// <summary>Builds the release of one goods-issue line from a warehouse location.</summary>
    public class RegularLocationReleaseFactory
    {
        private readonly IDepotReleaseRepository _repository;

        public RegularLocationReleaseFactory(IDepotReleaseRepository repository)
        {
            _repository = repository;
        }

        public LocationRelease Create(int entryId)
        {
            return new LocationRelease(entryId, _repository);
        }
    }
}
