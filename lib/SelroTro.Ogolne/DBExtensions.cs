using System;
using System.Data;

namespace SelroTro.Ogolne
{
    /// <summary>
    /// Null-safe reads from a data reader: a NULL column gives 0 (or the given default).
    /// </summary>
    public static class DBExtensions
    {
        public static int GetInt(this IDataRecord reader, int i)
        {
            return reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));
        }

        /// <summary>Reads by column name; NULL gives 0.</summary>
        public static int GetInt(this IDataRecord reader, string column)
        {
            return reader.GetInt(reader.GetOrdinal(column));
        }

        public static DateTime GetDateTime(this IDataRecord reader, string column)
        {
            return reader.GetDateTime(reader.GetOrdinal(column));
        }

        /// <summary>The column's value by name (DBNull when NULL).</summary>
        public static object GetValue(this IDataRecord reader, string column)
        {
            return reader.GetValue(reader.GetOrdinal(column));
        }

        public static decimal GetDecimal(this IDataRecord reader, string column, decimal defaultValue)
        {
            int i = reader.GetOrdinal(column);
            return reader.IsDBNull(i) ? defaultValue : Convert.ToDecimal(reader.GetValue(i));
        }
    }
}
