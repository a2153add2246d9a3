/*
 * Supplies the returns Localization, either directly or designated from a given warehouse number.
 */
using SelroTro.MotoDB.Lokalizacje;

namespace SelroTro.MotoDB.Lokalizacje
{
    public interface IWarehouseReturnsLocalization
    {
        Localization GetWarehouseArticleReturnsLocalization();
        Localization DesignateWarehouseArticleReturnsLocalization(int warehousNumber);
    }
}
