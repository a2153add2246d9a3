/*
 * Immutable record of which location in which warehouse a stock change goes to. The constructor
 * takes warehouse id, location id, location name and warehouse number, in that order, which
 * differs from the property order.
 */
namespace SelroTro.MotoDB.Lokalizacje
{
    public class LokalizationParam
    {

        public int WarehouseId { get; }

        public int WarehouseNumber { get; }

        public int LocalizationID { get; }

        public string LocalizationName { get; }

        public LokalizationParam(int magazynId, int lokalizacjaID, string lokalizacjaNazwa, int numerMagazynu)
        {
            WarehouseId = magazynId;
            LocalizationID = lokalizacjaID;
            LocalizationName = lokalizacjaNazwa;
            WarehouseNumber = numerMagazynu;
        }
    }
}
