/*
 * Plain data holder with no logic of its own; the report code fills and reads its properties.
 */
namespace SelroTro.Raporty.Models
{
    /// <summary>
    /// One row of the debt-payments report (a paid receivable/payable with its payment method).
    /// </summary>
    public class RaportDebt
    {
        public int DebtID { get; set; }
        public int DocSpID { get; set; }
        public string DebtNumber { get; set; }
        /// <summary>
        /// Dates are held as strings, so their format is whatever the code filling the row
        /// produced.
        /// </summary>
        public string DeadlineDate { get; set; }
        public bool Repaid { get; set; }
        public string Import { get; set; }
        public string TypeW { get; set; }
        public string RepaidDate { get; set; }
        public string CreateDate { get; set; }
        public string NumberSP { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Each amount can appear twice, as Value/RepaidValue and as PLNValue/RepaidValuePLN; the
        /// class only stores them and converts nothing.
        /// </summary>
        public decimal PLNValue { get; set; }
        public string KontShot { get; set; }
        public decimal Value { get; set; }
        public string KontFiks { get; set; }
        public string KontNip { get; set; }
        public decimal RepaidValue { get; set; }
        public int KontID { get; set; }
        public string SupplierFvNr { get; set; }
        public int IDCumulative { get; set; }
        public decimal RepaidValuePLN { get; set; }
        public string ShippingNumber { get; set; }
        public int NrPaymentMethod { get; set; }
        /// <summary>
        /// Netto and Vat are kept apart; nothing here checks them against Value.
        /// </summary>
        public decimal Netto { get; set; }
        public decimal Vat { get; set; }
        public string Type { get; set; }
        public int FiliaID { get; set; }
    }
}
