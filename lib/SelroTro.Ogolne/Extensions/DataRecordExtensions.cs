using System.Data;

namespace SelroTro.Ogolne.Extensions
{
    /// <summary>Reads of a data record by column name.</summary>
    public static class DataRecordExtensions
    {
        /// <summary>The column's value as text; NULL gives the default.</summary>
        public static string GetString(this IDataRecord record, string column, string defaultValue)
        {
            int i = record.GetOrdinal(column);
            return record.IsDBNull(i) ? defaultValue : record.GetValue(i).ToString();
        }

        /// <summary>True when the record has a column of that name (case-insensitive).</summary>
        public static bool HasColumn(this IDataRecord record, string column)
        {
            for (int i = 0; i < record.FieldCount; i++)
                if (string.Equals(record.GetName(i), column, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }
    }
}
