// Stand-in for the group's WSMotoKlient SOAP service (ASMX, namespace http://parts-wholesale.example/), called by
// MotoDB through WSMotoKlientRef.WSMotoKlient (address: setting MotoDB_WSMotoKlientRef_WSMotoKlient, or the
// caller's "adres" + "WSMotoKlient.asmx"). It keeps its own data: registered clients (fiks, cyvedor number, pin),
// an article catalogue with the centre's stock (sold by ZamowTowaryPH), each client's consignment ("komis") stock, its consignment invoices and the consignment
// lines deleted at the centre; it runs the operations that MotoDB calls on that data. Other operations answer
// with a SOAP fault.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Stubs.Soap;

namespace Stubs.WSMotoKlient
{
    public sealed class WSMotoKlientStandIn : SoapStandIn
    {
        public sealed class Article
        {
            public string Prefiks, Indeks, Nazwa, Symbol, Rodzaj = "T";
            public decimal CenaBrutto, CenaNetto, Vat = 23, Stan;
            public int ArtId, NrDostawcy, NrJednostkiMiary = 1, NrStawkiVat = 1, RegeneracjaId;
        }

        public sealed class Client
        {
            public string Pin;
            public readonly Dictionary<string, decimal> Komis = new Dictionary<string, decimal>();   // article no. -> quantity
            public readonly Dictionary<string, decimal> Ceny = new Dictionary<string, decimal>();    // article no. -> net price
            public readonly List<string> Skasowane = new List<string>();                             // "nr|quantity still counted" not yet handed over
            public readonly List<(string Numer, int PzkId, bool Pobrana)> Faktury = new List<(string, int, bool)>();
        }

        readonly Dictionary<string, Article> _articles = new Dictionary<string, Article>();
        readonly Dictionary<string, Client> _clients = new Dictionary<string, Client>();

        public WSMotoKlientStandIn(string url = "http://127.0.0.1:0/MotoBiznesWS/WSMotoKlient.asmx")
            : base("http://parts-wholesale.example/", url) { }

        /// <summary>Starts on a free port and points the proxy's setting MotoDB_WSMotoKlientRef_WSMotoKlient here.</summary>
        public static WSMotoKlientStandIn StartAtSetting()
        {
            var s = new WSMotoKlientStandIn();
            s.PointSetting("MotoDB_WSMotoKlientRef_WSMotoKlient");
            return s;
        }

        public void AddArticle(Article a) { lock (this) _articles[a.Prefiks + a.Indeks] = a; }

        public Client AddClient(string fiks, string cyvedor, string pin)
        {
            lock (this) return _clients[fiks + "/" + cyvedor] = new Client { Pin = pin };
        }

        /// <summary>Puts quantity of an article on the client's consignment stock at the given net price.</summary>
        public void PutOnConsignment(string fiks, string cyvedor, string nr, decimal ilosc, decimal cena)
        {
            lock (this) { var c = _clients[fiks + "/" + cyvedor]; c.Komis[nr] = Qty(c, nr) + ilosc; c.Ceny[nr] = cena; }
        }

        /// <summary>The centre removes quantity of an article from the client's consignment; the branch learns it once.</summary>
        public void DeleteFromConsignment(string fiks, string cyvedor, string nr, decimal ilosc)
        {
            lock (this)
            {
                var c = _clients[fiks + "/" + cyvedor];
                if (Qty(c, nr) < ilosc) throw new InvalidOperationException("Not enough on consignment: " + nr);
                c.Komis[nr] = Qty(c, nr) - ilosc;
                c.Skasowane.Add(nr + "|" + c.Komis[nr].ToString(CultureInfo.InvariantCulture));
            }
        }

        static decimal Qty(Client c, string nr) => c.Komis.TryGetValue(nr, out var q) ? q : 0;

        Client Auth(XElement req)
        {
            if (!_clients.TryGetValue(Str(req, "fiks") + "/" + Str(req, "cyvedor"), out var c) || c.Pin != Str(req, "pin"))
                throw new UnauthorizedAccessException("Brak autoryzacji klienta");
            return c;
        }

        static string Dec(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

        protected override IEnumerable<KeyValuePair<string, object>> Invoke(string op, XElement req)
        {
            switch (op)
            {
                case "ZwrocDaneArtykulu":
                    if (!_clients.Keys.Any(k => k.EndsWith("/" + Str(req, "cyvedor"))))
                        throw new UnauthorizedAccessException("Nieznany klient");
                    return new[] { R("ZwrocDaneArtykuluResult", Arr(req, "lista").Select(nr => _articles.TryGetValue(nr, out var a)
                        ? string.Join("|", a.Prefiks, a.Indeks, a.Nazwa, Dec(a.CenaBrutto), a.Symbol, a.NrDostawcy, a.NrJednostkiMiary,
                            a.NrStawkiVat, a.ArtId, a.RegeneracjaId, a.Rodzaj)
                        : "-2|-2").ToArray()) };
                case "ZamowTowaryPH":
                {
                    // An order "number|quantity[|target]" (+ "GUID|..|G") is sold from the centre's stock; one answer line per
                    // article as the group's service gives it: retail|net|VAT|sold|ordered further|still to order|sale unit.
                    if (!_clients.ContainsKey(Str(req, "fiks") + "/" + Str(req, "nr_kontrahenta_cyvedor")))
                        return new[] { R("ZamowTowaryPHResult", new[] { "Błąd autoryzacji użytkownika. Fiks: " + Str(req, "fiks") }) };
                    var answer = new List<string>();
                    foreach (var f in Arr(req, "lista_nr_cyvedor_ilosc").Select(l => l.Split('|')).Where(f => !f[0].Equals("GUID", StringComparison.OrdinalIgnoreCase)))
                    {
                        var a = _articles.Values.FirstOrDefault(x => x.Symbol == f[0] || x.Prefiks + x.Indeks == f[0]);
                        if (a == null) { answer.Add("-2|-2|-2|-2|-2|-2|-2"); continue; }
                        decimal sold = System.Math.Min(a.Stan, decimal.Parse(f[1], CultureInfo.InvariantCulture));
                        a.Stan -= sold;
                        answer.Add(string.Join("|", Dec(a.CenaBrutto), Dec(a.CenaNetto), a.Vat.ToString(CultureInfo.InvariantCulture),
                            sold.ToString(CultureInfo.InvariantCulture), "0", "0", "1"));
                    }
                    return new[] { R("ZamowTowaryPHResult", answer.ToArray()) };
                }
                case "ZwrocWartoscKomisu":
                {
                    var c = Auth(req);
                    return new[] { R("ZwrocWartoscKomisuResult", Dec(c.Komis.Sum(kv => kv.Value * c.Ceny[kv.Key]))) };
                }
                case "ZwrocSkasowanePozycjeKomis":
                {
                    var c = Auth(req);
                    var list = c.Skasowane.ToArray();
                    c.Skasowane.Clear();
                    return new[] { R("ZwrocSkasowanePozycjeKomisResult", list) };
                }
                case "ZwrocNiepobraneFakturyKomisowe":
                    return new[] { R("ZwrocNiepobraneFakturyKomisoweResult",
                        Auth(req).Faktury.Where(f => !f.Pobrana).Select(f => f.Numer + "|" + f.PzkId).ToArray()) };
                case "PotwierdzenieOdbioruDokumentu":
                {
                    // The branch confirms it took a consignment invoice (by number): it is no longer listed as new.
                    var c = Auth(req);
                    string numer = Str(req, "numer");
                    for (int i = 0; i < c.Faktury.Count; i++)
                        if (c.Faktury[i].Numer == numer) c.Faktury[i] = (numer, c.Faktury[i].PzkId, true);
                    return new KeyValuePair<string, object>[0];
                }
                default:
                    throw new NotSupportedException("Operation not available in the stand-in: " + op);
            }
        }
    }
}
