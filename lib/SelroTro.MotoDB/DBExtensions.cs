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
    }
}
