using System;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto
{
    /// <summary>Totals of one document (or day) per VAT rate for the Xpertis export; names are the query's columns.</summary>
    public class XpertisDokumentPozycjaDto
    {
        public int doksp_id { get; set; }
        public int id_powiazanego { get; set; }
        public int filia_id { get; set; }
        public string numer_faktury { get; set; }
        public string nr_fakt_dostawcy { get; set; }
        public DateTime? data_wystawienia { get; set; }
        public decimal kurs { get; set; }
        public decimal procent_vat { get; set; }
        public string symbol_waluty { get; set; }
        public string czy_platnosc_karta { get; set; }
        public decimal wartosc_netto { get; set; }
        public decimal wartosc_brutto { get; set; }
        public string sposob_przelicz { get; set; }
        public string platnosc_nazwa { get; set; }
    }
}
