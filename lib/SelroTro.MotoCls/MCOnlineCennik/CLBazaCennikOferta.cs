using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelroTro.MotoCls.MCOnlineCennik
{
    /// <summary>
    /// One article of the MC Online price list / offer and its record form: fields joined with "|", decimals with a
    /// dot. The offer carries the stock, the price list does not.
    /// </summary>
    public class CLBazaCennikOferta
    {
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
        public string NrCyveDor { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public decimal CenaNetto { get; set; }
        public int Stan { get; set; }
        public decimal StawkaVat { get; set; }
        public string NrOE { get; set; }
        public decimal IloscSprzedazna { get; set; }
        public string JednMiary { get; set; }
        public decimal Kaucja { get; set; }
        public string Waluta { get; set; }
        public string czyNiezwracalny { get; set; }
        public string NR_CYVEDOR_ZASTEPNIKA { get; set; }

        /// <summary>
        /// Records of the articles in order (price list: czyCennik true, without stock; offer: with stock). An article
        /// without its article number or unit cannot be listed: it is left out and named in errors as "prefix index: reason".
        /// </summary>
        public static string[] ToArrayCennikOferta(List<CLBazaCennikOferta> list, bool czyCennik, out string[] errors)
        {
            var ret = new List<string>();
            var err = new List<string>();
            foreach (var o in list)
            {
                if (string.IsNullOrWhiteSpace(o.NrCyveDor)) { err.Add(o.Prefiks + " " + o.Indeks + ": brak numeru artykułu"); continue; }
                if (string.IsNullOrWhiteSpace(o.JednMiary)) { err.Add(o.Prefiks + " " + o.Indeks + ": brak jednostki miary"); continue; }
                var f = new List<string> { o.Prefiks, o.Indeks, o.NrCyveDor, o.Nazwa, o.Opis, Dec(o.CenaNetto) };
                if (!czyCennik)
                    f.Add(o.Stan.ToString(CultureInfo.InvariantCulture));
                f.AddRange(new[] { Dec(o.StawkaVat), o.NrOE, Dec(o.IloscSprzedazna), o.JednMiary, Dec(o.Kaucja), o.Waluta,
                    string.IsNullOrEmpty(o.czyNiezwracalny) ? "N" : o.czyNiezwracalny, o.NR_CYVEDOR_ZASTEPNIKA });
                ret.Add(string.Join("|", f.Select(s => (s ?? "").Replace('|', '/'))));
            }
            errors = err.ToArray();
            return ret.ToArray();
        }

        static string Dec(decimal d) => d.ToString("0.00##", CultureInfo.InvariantCulture);
    }
}
