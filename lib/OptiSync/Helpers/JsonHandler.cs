using Newtonsoft.Json;

namespace OptiSync.Helpers
{
    /// <summary>JSON form of the OptiSync messages and settings.</summary>
    public static class JsonHandler
    {
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
