using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SelroTro.Ogolne.Extensions
{
    /// <summary>
    /// The code an enum value has in the database: the text of its [Description] when it has one,
    /// else the character whose code is the value (enums of one-letter codes, e.g. ROBOCZY = 'R').
    /// </summary>
    public static class EnumExtensions
    {
        public static string ToDbString(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                .Cast<DescriptionAttribute>().FirstOrDefault();
            if (description != null) return description.Description;
            return ((char)Convert.ToInt32(value)).ToString();
        }

        public static string[] ToDbString<T>(this IEnumerable<T> values) where T : Enum
        {
            return values.Select(x => x.ToDbString()).ToArray();
        }
    }
}
