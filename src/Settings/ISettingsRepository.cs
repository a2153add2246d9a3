/*
 * Reads and saves the whole Settings object in a single call.
 */
namespace SelroTro.MotoDB.Settings
{
    public interface ISettingsRepository
    {
        Settings Get();
        void Save(Settings settings);
    }
}
