using System;
using System.Globalization;

namespace SelroTro.Ogolne
{
    /// <summary>
    /// Conversions of database and text values (DBNull/null/empty give the type's default).
    /// Decimal text is read with either ',' or '.' as the separator.
    /// </summary>
    public static class PBExtensions
    {
        public static bool IsNotEmpty(this object value)
        {
            return value != null && value != DBNull.Value && value.ToString() != "";
        }

        public static int ToInt(this object value)
        {
            if (!value.IsNotEmpty()) return 0;
            if (value is IConvertible && !(value is string)) return Convert.ToInt32(value);
            return (int)ToDecimal(value);
        }

        public static decimal ToDecimal(this object value)
        {
            if (!value.IsNotEmpty()) return 0M;
            if (value is IConvertible && !(value is string)) return Convert.ToDecimal(value);
            decimal d;
            decimal.TryParse(value.ToString().Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out d);
            return d;
        }

        public static DateTime ToDateTime(this object value)
        {
            if (!value.IsNotEmpty()) return DateTime.MinValue;
            if (value is DateTime) return (DateTime)value;
            DateTime dt;
            DateTime.TryParse(value.ToString(), out dt);
            return dt;
        }

        /// <summary>
        /// True when the text contains any of the '|'-separated fragments, e.g. "Z".ContainsAny("Z|D").
        /// </summary>
        public static bool ContainsAny(this string value, string fragments)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(fragments)) return false;
            foreach (var f in fragments.Split('|'))
                if (f.Length > 0 && value.Contains(f)) return true;
            return false;
        }
    }
}
