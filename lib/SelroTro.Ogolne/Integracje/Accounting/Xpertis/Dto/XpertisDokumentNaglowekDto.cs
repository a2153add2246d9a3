/*
 * Header row of one exported document. Its names match the query's columns, so renaming a property
 * breaks the mapping. Flags stay text, and two sets of totals sit side by side.
 */
using System;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto
{
    /// <summary>Header of one document of the Xpertis export; property names are the query's column names (Dapper).</summary>
    public class XpertisDokumentNaglowekDto
    {
        public int id { get; set; }
        public string numer { get; set; }
        public int filia_id { get; set; }
        /// <summary>
        /// Non-nullable, unlike data_transakcji and termin_platnosci, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime data_wystawienia { get; set; }
        public DateTime? data_transakcji { get; set; }
        public DateTime? termin_platnosci { get; set; }
        public string kontrahent_fiks { get; set; }
        public string kontrahent_rodzaj { get; set; }
        public string rachunek { get; set; }
        /// <summary>
        /// This flag, czy_platnosc_gotowka, czy_skonto and zafiskalizowany are kept as text; none
        /// is turned into bool here.
        /// </summary>
        public string czy_platnosc_karta { get; set; }
        public string czy_platnosc_gotowka { get; set; }
        /// <summary>
        /// Non-nullable rate. Nothing here computes the _waluta_domyslna totals from the plain
        /// ones.
        /// </summary>
        public decimal kurs { get; set; }
        public decimal wartosc_netto { get; set; }
        public decimal wartosc_vat { get; set; }
        public decimal wartosc_netto_waluta_domyslna { get; set; }
        public decimal wartosc_vat_waluta_domyslna { get; set; }
        public string symbol_waluty { get; set; }
        public string nr_fakt_dostawcy { get; set; }
        public string numer_dokumentu_korygowanego { get; set; }
        public string czy_skonto { get; set; }
        /// <summary>
        /// MPP and the three GTU fields are plain strings; this type does not parse them.
        /// </summary>
        public string MPP { get; set; }
        public string GTU_InvoiceItems { get; set; }
        public string GTU_Invoice { get; set; }
        public string GTU_InvoiceType { get; set; }
        public string platnosc_nazwa { get; set; }
        public string zafiskalizowany { get; set; }
    }
}
