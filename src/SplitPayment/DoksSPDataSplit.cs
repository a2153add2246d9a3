/*
 * Reads one document row's net amount, VAT, rate, currency symbol and branch from the reader that
 * GetSplitPaymentData opens.
 */
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.SplitPayment
{
    public class DoksSPDataSplit
    {
        public DoksSPDataSplit(PgSqlDataReader dr)
        {
            Netto = dr.GetDecimal("netto");
            Vat = dr.GetDecimal("vat");
            Kurs = dr.GetDecimal("kurs");
            Waluta = dr.GetString("symbol");
            FiliaId = dr.GetInt32("filia_id");

        }

        public decimal Netto { get; set; }

        public decimal Vat { get; set; }


        public decimal Kurs { get; set; }
        /// <summary>
        /// The gross amount converted with the rate: net 100, VAT 23 and rate 4 give 492.
        /// </summary>
        public decimal WartoscPLN => (Netto + Vat) * Kurs;
        public string Waluta { get; set; }

        /// <summary>
        /// Any symbol other than "PLN" counts as export, which selects the currency annotation.
        /// </summary>
        public bool Eksportowa => Waluta != "PLN";

        public int FiliaId { get; set; }
    }

}
