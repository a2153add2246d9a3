/*
 * One cash-register report item as its query returns it. It links a cash document to a sales
 * document number and a contractor code.
 */
using System;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto
{
    /// <summary>One item of a cash-register report for the Xpertis export.</summary>
    public class XpertisDokumentKasowyDto
    {
        public string numer_raportu_kasowego { get; set; }
        public int kasa_id { get; set; }
        public string numer_dokumentu_kasowego { get; set; }
        public string kontrahent_fiks { get; set; }
        public string numer_dokumentu_sprzedazy { get; set; }
        /// <summary>
        /// A non-nullable decimal, so a missing amount would read as zero.
        /// </summary>
        public decimal wartosc { get; set; }
        public string opis { get; set; }
        /// <summary>
        /// Nullable, like filia_id below, so an item need not carry a sale date or branch.
        /// </summary>
        public DateTime? data_wystawienia_dok_sprzedazy { get; set; }
        public int? filia_id { get; set; }
    }
}
