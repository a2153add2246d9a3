using System.Collections.Generic;

namespace SelroTro.MotoCls.Common.CountryCodes
{
    /// <summary>
    /// Maps country codes and country names as users type them (upper case) to ISO 3166 alpha-3 codes.
    /// </summary>
    public static class UserCountryCodes
    {
        private static readonly string[,] IsoCodes =
        {
            { "PL", "POL" }, { "DE", "DEU" }, { "CZ", "CZE" }, { "SK", "SVK" }, { "LT", "LTU" }, { "LV", "LVA" },
            { "EE", "EST" }, { "UA", "UKR" }, { "BY", "BLR" }, { "RU", "RUS" }, { "AT", "AUT" }, { "HU", "HUN" },
            { "FR", "FRA" }, { "IT", "ITA" }, { "ES", "ESP" }, { "NL", "NLD" }, { "BE", "BEL" }, { "DK", "DNK" },
            { "SE", "SWE" }, { "GB", "GBR" }, { "US", "USA" }, { "RO", "ROU" }, { "BG", "BGR" }, { "CH", "CHE" }
        };

        private static readonly string[,] UserCountries =
        {
            { "POLSKA", "POL" }, { "NIEMCY", "DEU" }, { "CZECHY", "CZE" }, { "SŁOWACJA", "SVK" }, { "SLOWACJA", "SVK" },
            { "LITWA", "LTU" }, { "ŁOTWA", "LVA" }, { "LOTWA", "LVA" }, { "ESTONIA", "EST" }, { "UKRAINA", "UKR" },
            { "BIAŁORUŚ", "BLR" }, { "BIALORUS", "BLR" }, { "ROSJA", "RUS" }, { "AUSTRIA", "AUT" }, { "WĘGRY", "HUN" },
            { "WEGRY", "HUN" }, { "FRANCJA", "FRA" }, { "WŁOCHY", "ITA" }, { "WLOCHY", "ITA" }, { "HISZPANIA", "ESP" },
            { "HOLANDIA", "NLD" }, { "BELGIA", "BEL" }, { "DANIA", "DNK" }, { "SZWECJA", "SWE" },
            { "WIELKA BRYTANIA", "GBR" }, { "USA", "USA" }, { "RUMUNIA", "ROU" }, { "BUŁGARIA", "BGR" }, { "SZWAJCARIA", "CHE" }
        };

        /// <summary>
        /// Upper-case code or name -> alpha-3 code. Holds the ISO alpha-2 and alpha-3 codes from the start.
        /// </summary>
        public static Dictionary<string, string> CountryCodesAlpha3 { get; } = Build(IsoCodes);

        private static Dictionary<string, string> Build(string[,] pairs)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < pairs.GetLength(0); i++)
            {
                d[pairs[i, 0]] = pairs[i, 1];
                d[pairs[i, 1]] = pairs[i, 1];
            }
            return d;
        }

        /// <summary>ISO 3166 alpha-2 code of a country as users enter it (code or Polish name); "" when unknown.</summary>
        public static string GetCountryCode2(string country) => CountryCodes_ISO3166_ALPHA2.GetCountryCodeStatic(country);

        /// <summary>
        /// Adds the country names users enter in contractor cards (Polish names) with their alpha-3 codes.
        /// </summary>
        public static void AddUserCountriesWithCode()
        {
            lock (CountryCodesAlpha3)
                for (int i = 0; i < UserCountries.GetLength(0); i++)
                    CountryCodesAlpha3[UserCountries[i, 0]] = UserCountries[i, 1];
        }
    }
}
