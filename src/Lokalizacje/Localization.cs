/*
 * Describes one dictionary location of a warehouse. Each bool flag reads its text column and is
 * true only when that text is exactly "T", so null or lowercase text gives false.
 */
namespace SelroTro.MotoDB.Lokalizacje
{
    public class Localization
    {
        public int Id { get; }
        public int WarehouseNumber { get; }
        public string Name { get; }
        public string commision { get; }
        public bool Commision => commision == "T";
        public string warehouseReturn { get;}
        public bool WarehouseReturn => warehouseReturn == "T";
        public string warehouseTemporaryReturn { get;}
        public bool WarehouseTemporaryReturn => warehouseTemporaryReturn == "T";
    }
}
