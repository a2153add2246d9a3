/*
 * Removes every MP or PBR, in any letter case, from a barcode, e.g. "mp123PBR" becomes "123".
 */
using System.Text.RegularExpressions;

namespace SelroTro.MotoDB.Extensions
{
    public static class StringExtensions
    {
        public static string NormalizeBarCode(this string barCode)
        {
            return new Regex("(MP|PBR)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Replace(barCode, string.Empty);
        }
    }
}
