using System.Linq;

namespace SelroTro.MotoCls.Common.CountryCodes
{
    /// <summary>
    /// Country as entered on a contractor card (ISO code or Polish name, any case) to its ISO 3166 alpha-2 code,
    /// from the codes and names of UserCountryCodes; "" when the country is not known.
    /// </summary>
    public class CountryCodes_ISO3166_ALPHA2
    {
        public string GetCountryCode(string country) => GetCountryCodeStatic(country);

        public static string GetCountryCodeStatic(string country)
        {
            if (string.IsNullOrWhiteSpace(country))
                return "";
            UserCountryCodes.AddUserCountriesWithCode();
            var codes = UserCountryCodes.CountryCodesAlpha3;
            lock (codes)
            {
                if (!codes.TryGetValue(country.Trim().ToUpper(), out string alpha3))
                    return "";
                return codes.FirstOrDefault(kv => kv.Key.Length == 2 && kv.Value == alpha3).Key ?? "";
            }
        }
    }
}
