/*
 * Header of a purchase receipt for JPK, with its net and VAT totals, its invoice number and date,
 * and the party's data.
 */
using System;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    /// <summary>Header of a purchase receipt (PZ) with its supplier for JPK.</summary>
    public class ZamowienieDto
    {
        public int Id { get; set; }
        public string NumerFaktury { get; set; }
        public DateTime DataWystawienia { get; set; }
        public DateTime? DataFaktury { get; set; }
        public decimal Skonto { get; set; }
        public decimal Netto { get; set; }
        public decimal Vat { get; set; }
        public string NumerKsef { get; set; }
        /// <summary>
        /// Party data as a DanePodmiotuDto; the class summary calls this party the supplier.
        /// </summary>
        public DanePodmiotuDto Nabywca { get; set; }
    }
}
