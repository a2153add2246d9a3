/*
 * Builds SQL bit-flag expressions from an enum value's integer form: testing whether all its bits
 * are set or not set in a column, and setting or clearing them.
 */
using System;

namespace SelroTro.MotoDB.Extensions
{
    public static class EnumColumnQueryExtensions
    {
        public static string IsSetIn(this Enum e, string column)
        {
            // E.g. value 6 gives "((col & 6) = 6)", which is true only when both bit 2 and bit 4
            // are set.
            var value = Convert.ToInt32(e);
            return $"(({column} & {value}) = {value})";
        }

        public static string IsNotSetIn(this Enum e, string column)
        {
            var value = Convert.ToInt32(e);
            return $"(({column} & {value}) <> {value})";
        }

        public static string SetValue(this Enum e, string column, bool value)
        {
            var val = Convert.ToInt32(e);
            // Clearing subtracts only the bits present.
            return value ? $" ({column} | {val})" : $" ({column}  - ({column} & {val} ))";
        }
    }
}
