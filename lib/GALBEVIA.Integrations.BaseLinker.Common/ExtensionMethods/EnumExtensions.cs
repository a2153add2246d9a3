/*
 * This extension works on any enum value and looks the member up by reflection on every call, with
 * no caching.
 */
using System;
using System.Linq;
using GALBEVIA.Integrations.BaseLinker.Common.Attributes;

namespace GALBEVIA.Integrations.BaseLinker.Common.ExtensionMethods
{
    public static class EnumExtensions
    {
        /// <summary>The member's [EnumStringValue] text, or its name when it has none.</summary>
        public static string GetString(this Enum value)
        {
            // For a value that matches no member, for example (MyEnum)5, ToString gives "5",
            // GetField returns null, and the name fallback then returns "5".
            var field = value.GetType().GetField(value.ToString());
            var attr = field?.GetCustomAttributes(typeof(EnumStringValueAttribute), false).Cast<EnumStringValueAttribute>().FirstOrDefault();
            return attr != null ? attr.Value : value.ToString();
        }
    }
}
