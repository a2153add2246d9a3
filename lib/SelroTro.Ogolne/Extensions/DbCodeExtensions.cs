using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.Ogolne.Extensions
{
    /// <summary>Compares database codes with enum values and lists enum codes for an SQL IN list.</summary>
    public static class DbCodeExtensions
    {
        /// <summary>True when the code read from the database is the code of the value.</summary>
        public static bool Is(this string code, Enum value)
        {
            return code == value.ToDbString();
        }

        public static bool IsOneOf(this string code, params Enum[] values)
        {
            return values.Any(v => code.Is(v));
        }

        /// <summary>Codes quoted and joined with commas, e.g. 'P','B'.</summary>
        public static string DbConcat<T>(this IEnumerable<T> values) where T : Enum
        {
            return string.Join(",", values.Select(v => "'" + v.ToDbString().Replace("'", "''") + "'"));
        }
    }
}
