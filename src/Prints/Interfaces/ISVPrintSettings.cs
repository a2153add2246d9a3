/*
 * Returns the print settings as a single PrintsSettingsDTO.
 */
using SelroTro.Ogolne.Dto.Prints;

namespace SelroTro.MotoDB.Prints.Interfaces
{
    public interface ISVPrintSettings
    {
        PrintsSettingsDTO GetSettings();
    }
}
