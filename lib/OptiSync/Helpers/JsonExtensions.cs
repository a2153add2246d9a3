/*
 * Lets a JSON string deserialize itself through JsonHandler, as OptiSyncSettings.FromJson does.
 */
namespace OptiSync.Helpers
{
    public static class JsonExtensions
    {
        public static T ToObject<T>(this string json)
        {
            return JsonHandler.ToObject<T>(json);
        }
    }
}
