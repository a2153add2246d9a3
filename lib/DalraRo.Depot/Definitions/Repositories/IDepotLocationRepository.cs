/*
 * Declares a lookup of one storage location by its id.
 */
using DalraRo.Depot.Definitions.Dto;

namespace DalraRo.Depot.Definitions.Repositories
{
    public interface IDepotLocationRepository
    {
        DepotLocationDto Query(int locationId);
    }
}
