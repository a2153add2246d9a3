using System;
using System.Globalization;

namespace SelroTro.Definicje
{
    /// <summary>Text forms of values used in exported files.</summary>
    public static class Formatowanie
    {
        /// <summary>Short date: yyyy-MM-dd (no time).</summary>
        public static string DajKrotkaData(DateTime data)
        {
            return data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
