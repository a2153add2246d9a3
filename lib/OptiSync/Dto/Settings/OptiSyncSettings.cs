using OptiSync.Helpers;

namespace OptiSync.Dto.Settings
{
    /// <summary>Communication settings, kept as JSON: Timeout of one call in seconds.</summary>
    public class OptiSyncSettings
    {
        public int Timeout { get; set; } = 100;

        /// <summary>Settings from their JSON; none given means the defaults.</summary>
        public static OptiSyncSettings FromJson(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? new OptiSyncSettings() : json.ToObject<OptiSyncSettings>();
        }
    }
}
