/*
 * Header of a JPK_VAT sales invoice or correction together with its buyer's data.
 */
using System;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    /// <summary>Header of a sales invoice or invoice correction for JPK_VAT.</summary>
    public class FakturaDto
    {
        public int Id { get; set; }
        public string NumerFaktury { get; set; }
        public DateTime DataWystawienia { get; set; }
        public DateTime? DataTransakcji { get; set; }
        /// <summary>
        /// The corrected invoice's number, which together with the date below forms the reference
        /// fields of a correction.
        /// </summary>
        public string NrFaKorygowanej { get; set; }
        public DateTime? DataWystawieniaFaKorygowanej { get; set; }
        public decimal Skonto { get; set; }
        public string PrzyczynaKorekty { get; set; }
        public string TytulKorekty { get; set; }
        public string SposobPodsumowania { get; set; }
        public string NumerKsef { get; set; }
        public string KodSprzedazy { get; set; }
        /// <summary>
        /// Buyer data; IJpkInvoiceRepository.QueryContractorHistoricalData takes an invoice and
        /// returns the same DanePodmiotuDto type.
        /// </summary>
        public DanePodmiotuDto Nabywca { get; set; }
    }
}
