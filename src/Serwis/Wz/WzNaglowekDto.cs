using System;

namespace SelroTro.MotoDB.Serwis.Wz
{
    /// <summary>
    /// Header of one document. The sums and the line count cover only unsettled lines, and
    /// IdWydruku is null when nothing has been printed.
    /// </summary>
    public class WzNaglowekDto
    {
        /// <summary>
        /// Id dokumentu w bazie Enova 365
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Numer dokumentu
        /// </summary>
        public string Numer { get; set; }

        /// <summary>
        /// Data wystawienia dokumentu
        /// </summary>
        public DateTime DataWystawienia { get; set; }

        /// <summary>
        /// Liczna pozycji nierozliczonych
        /// </summary>
        public int IloscNierozliczonych { get; set; }

        /// <summary>
        /// Suma netto pozycji nierozliczonych
        /// </summary>
        public decimal SumaNierozliczonaNetto { get; set; }

        /// <summary>
        /// Suma VAT pozycji nierozliczonych
        /// </summary>
        public decimal SumaNierozliczonaVAT { get; set; }

        /// <summary>
        /// Suma brutto pozycji nierozliczonych
        /// </summary>
        public decimal SumaNierozliczonaBrutto { get; set; }

        /// <summary>
        /// Id ostatniego wydruku
        /// </summary>
        public int? IdWydruku { get; set; }
    }
}
