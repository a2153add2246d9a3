using System.Data;

namespace SelroTro.MotoDB
{
    /// <summary>The reads the code calls by this name; the fuller SelroTro.Ogolne.DBExtensions does the work.</summary>
    public static class DBExtensions
    {
        public static int GetInt(this IDataRecord record, int i) => global::SelroTro.Ogolne.DBExtensions.GetInt(record, i);

        public static int GetInt(this IDataRecord record, string column) => global::SelroTro.Ogolne.DBExtensions.GetInt(record, column);

        public static decimal GetDecimal(this IDataRecord record, string column, decimal defaultValue) => global::SelroTro.Ogolne.DBExtensions.GetDecimal(record, column, defaultValue);
    }
}
