/*
 * Receivables are fed in one call at a time into an in-memory DataTable. Each DodajWierzytelnosc
 * call resolves the group head, creates the group's row the first time its key appears, and adds
 * the amounts to that row. ZwrocWierzytelnosciDaneZagregowane hands back the table. _grupy and
 * _wynik share the same row objects, and the table itself is returned rather than a snapshot. So
 * any later call still changes rows a caller already holds; add every receivable first, then take
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SelroTro.MotoCls
{
    /// <summary>
    /// Sums receivables per main contractor (the main branch of the contractor's fiks group) and
    /// currency; with NUMER_FAKTURY also per document number. The result has one row per group.
    /// </summary>
    public class WierzytelnosciAgregacja
    {
        public enum OpcjeSplacenia { WSZYSTKIE, NIEPRZETERMINOWANE, NIESPLACONE, SPLACONE_I_CZEsCIOWO, NA_DZIEN }

        /// <summary>
        /// NUMER_FAKTURY adds the document number to the group key and fills the numer column with
        /// it; DOKUMENTOW leaves numer empty and merges documents of one group and currency.
        /// </summary>
        public enum RodzajAgregacji { NUMER_FAKTURY, DOKUMENTOW }

        /// <summary>Main branch of a contractor group (kontrahent.filia_glowna = 'T').</summary>
        public class KontrahentGlowny
        {
            /// <summary>
            /// Written to the fiks column and used as the first part of the group key.
            /// </summary>
            public string Fiks { get; set; }
            public int KontrId { get; set; }
            public string Nip { get; set; }
            public string Skrot { get; set; }
            public string Nazwa { get; set; }
        }

        private readonly RodzajAgregacji _rodzaj;
        /// <summary>
        /// Looked up by the fiks passed to DodajWierzytelnosc; a null map becomes empty, so then
        /// every contractor forms its own group.
        /// </summary>
        private readonly Dictionary<string, KontrahentGlowny> _glowni;
        private readonly DataTable _wynik = new DataTable("WierzytelnosciZagregowane");
        /// <summary>
        /// Maps a group key to its row in _wynik, so each key gets exactly one row.
        /// </summary>
        private readonly Dictionary<string, DataRow> _grupy = new Dictionary<string, DataRow>();

        public WierzytelnosciAgregacja(RodzajAgregacji rodzaj, Dictionary<string, KontrahentGlowny> kontrahenciGlowni)
        {
            _rodzaj = rodzaj;
            _glowni = kontrahenciGlowni ?? new Dictionary<string, KontrahentGlowny>();
            foreach (var c in new[] { "fiks", "skrot_kontr", "nazwa", "nip", "symbol_wal", "numer", "obsluga", "obsluga_naz" })
                _wynik.Columns.Add(c, typeof(string));
            _wynik.Columns.Add("kontr_id", typeof(int));
            // A default of 0 lets the first addition cast a fresh row's counter and sums without a
            // DBNull check.
            _wynik.Columns.Add("ilosc_dok", typeof(int)).DefaultValue = 0;
            foreach (var c in new[] { "netto", "vat", "wartosc_pln", "splacona_pln", "wartosc_wierz", "wartoscpln_wierz", "pozostalo_pln" })
                _wynik.Columns.Add(c, typeof(decimal)).DefaultValue = 0m;
        }

        public void DodajWierzytelnosc(int kontrId, DateTime terminPlatnosci, DateTime dataWystawienia, string numer, decimal netto, decimal vat,
            decimal kwota, decimal splaconaKwotaPln, string splacona, string splaconaZn, string walutaSymbol, string uwagi, string uwagiFs,
            string nrFaktDostawcy, string skrot, string fiks, string faktor, string obsluga, string sposobPlatnosci, DateTime dataSplaty,
            string trasaKod, decimal kurs, string importStatus, string nip, string obslugaNazwisko, string rodzajDok, int dokSpId,
            int nrSposobuPlatnosci, int wierzId, decimal kursSp, decimal wartoscWierz, decimal wartoscPlnWierz)
        {
            // A contractor whose fiks has no main branch is its own group.
            KontrahentGlowny glowny;
            // An empty fiks is stored as "Brak", and the contractor's skrot also serves as the
            // group name.
            if (string.IsNullOrEmpty(fiks) || !_glowni.TryGetValue(fiks, out glowny))
                glowny = new KontrahentGlowny { Fiks = string.IsNullOrEmpty(fiks) ? "Brak" : fiks, KontrId = kontrId, Nip = nip, Skrot = skrot, Nazwa = skrot };
            // Example: fiks "F1", head 12, currency "PLN" and number "FV/1" give "F1|12|PLN|FV/1"
            // under NUMER_FAKTURY and "F1|12|PLN" otherwise. Contractors without a mapped head
            // differ by KontrId, so they never merge.
            string klucz = glowny.Fiks + "|" + glowny.KontrId + "|" + walutaSymbol + (_rodzaj == RodzajAgregacji.NUMER_FAKTURY ? "|" + numer : "");
            DataRow r;
            if (!_grupy.TryGetValue(klucz, out r))
            {
                r = _wynik.NewRow();
                r["fiks"] = glowny.Fiks;
                r["kontr_id"] = glowny.KontrId;
                r["skrot_kontr"] = glowny.Skrot;
                r["nazwa"] = glowny.Nazwa;
                r["nip"] = glowny.Nip;
                r["symbol_wal"] = walutaSymbol;
                r["numer"] = _rodzaj == RodzajAgregacji.NUMER_FAKTURY ? numer : string.Empty;
                // The handler columns come from the group's first receivable; later receivables do
                // not change them.
                r["obsluga"] = obsluga;
                r["obsluga_naz"] = obslugaNazwisko;
                _wynik.Rows.Add(r);
                _grupy[klucz] = r;
            }
            // Counts the receivables added to the group.
            r["ilosc_dok"] = (int)r["ilosc_dok"] + 1;
            r["netto"] = (decimal)r["netto"] + netto;
            r["vat"] = (decimal)r["vat"] + vat;
            r["wartosc_pln"] = (decimal)r["wartosc_pln"] + kwota;
            r["splacona_pln"] = (decimal)r["splacona_pln"] + splaconaKwotaPln;
            r["wartosc_wierz"] = (decimal)r["wartosc_wierz"] + wartoscWierz;
            r["wartoscpln_wierz"] = (decimal)r["wartoscpln_wierz"] + wartoscPlnWierz;
            // This is recomputed from the running totals on every call. Example: 600 with 100
            // repaid, then 400 with 300 repaid, gives 1000 - 400 = 600.
            r["pozostalo_pln"] = (decimal)r["wartoscpln_wierz"] - (decimal)r["splacona_pln"];
        }

        public DataTable ZwrocWierzytelnosciDaneZagregowane()
        {
            // Marks the added rows as unchanged. The same table instance is returned, so further
            // additions still modify it.
            _wynik.AcceptChanges();
            return _wynik;
        }
    }
}
