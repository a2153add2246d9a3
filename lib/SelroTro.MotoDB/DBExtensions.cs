using System;
using System.Data;

namespace SelroTro.MotoDB
{
    /// <summary>Reading values of a data record in the forms the code uses.</summary>
    public static class DBExtensions
    {
        /// <summary>The column as an int (any numeric column converts); DBNull gives 0.</summary>
        public static int GetInt(this IDataRecord record, int i)
        {
            return record.IsDBNull(i) ? 0 : Convert.ToInt32(record.GetValue(i));
        }

        /// <summary>The named column as an int; DBNull gives 0.</summary>
        public static int GetInt(this IDataRecord record, string column)
        {
            return record.GetInt(record.GetOrdinal(column));
        }

        /// <summary>The named column as a decimal; DBNull gives the default.</summary>
        public static decimal GetDecimal(this IDataRecord record, string column, decimal defaultValue)
        {
            int i = record.GetOrdinal(column);
            return record.IsDBNull(i) ? defaultValue : Convert.ToDecimal(record.GetValue(i));
        }
    }
}
