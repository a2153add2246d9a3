namespace SelroTro.Ogolne.Extensions
{
    /// <summary>Flags are stored in the database as one letter: 'T' (tak) or 'N' (nie).</summary>
    public static class BoolExtensions
    {
        public static char ToChar(this bool value)
        {
            return value ? 'T' : 'N';
        }

        /// <summary>The flag as the database stores it in text columns: "T" or "N".</summary>
        public static string ToDbBool(this bool value)
        {
            return value ? "T" : "N";
        }

        /// <summary>True for "T", "Y", "1" and "true" in any case; false for anything else, null included.</summary>
        public static bool ToBool(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            switch (value.Trim().ToUpperInvariant())
            {
                case "T":
                case "Y":
                case "1":
                case "TRUE":
                    return true;
                default:
                    return false;
            }
        }
    }
}
