/*
 * One invoice or correction line as returned by the JPK_VAT line query. Properties keep the
 * query's snake_case column names so that mapping by column name matches them.
 */
using System;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    /// <summary>One line of an invoice or correction for JPK_VAT; names are the query's columns.</summary>
    public class FakturaWierszDto
    {
        public int poz_id { get; set; }
        public string numer_faktury { get; set; }
        public string sposob_przeliczania { get; set; }
        public int faktura_id { get; set; }
        public int dokument_sprzedazowy_id { get; set; }
        public string nazwa_towaru { get; set; }
        public decimal cena_netto { get; set; }
        public string stawka_podatku { get; set; }
        public decimal procent_vat { get; set; }
        public decimal ilosc { get; set; }
        public string miara { get; set; }
        public decimal skonto { get; set; }
        /// <summary>
        /// Id of the line this one corrects. It and the three wiersz_korygowany_ values below are
        /// nullable, so a line with no corrected line can leave them all empty.
        /// </summary>
        public int? pozycja_korygowana_id { get; set; }
        public decimal? wiersz_korygowany_cena_netto { get; set; }
        public decimal? wiersz_korygowany_ilosc { get; set; }
        public decimal? wiersz_korygowany_skonto { get; set; }
        public string kod_gtu { get; set; }
        public string prefiks_indeks { get; set; }
    }
}
