using System;
using System.Data;

namespace SelroTro.MotoDB.SplitPayment
{
    /// <summary>
    /// Adnotacja  split payment
    /// </summary>
    public class CLAdnotacjaSplit
    {
        /// <summary>
        /// The id and threshold are parsed from the text form of the columns, so the row's column
        /// types can vary.
        /// </summary>
        public CLAdnotacjaSplit(DataRow drAdn)
        {
            AdnotacjaID = int.Parse(drAdn["adn_id"].ToString());

            // A null threshold gives zero, so the annotation then applies to every invoice value.
            SplitPaymentValue = drAdn.IsNull("splitpayment_wartosc") ? decimal.Zero : decimal.Parse(drAdn["splitpayment_wartosc"].ToString());
        }

        /// <summary>
        /// Id adnotacji
        /// </summary>
        public int AdnotacjaID { get; set; }

        /// <summary>
        /// Wymagana adnotacja dla faktur walutowych
        /// </summary>
        public Boolean SplitPaymentCurrency { get; set; }

        /// <summary>
        /// Wymagana adnotacja dla faktur PLN
        /// </summary>
        public Boolean SplitPaymentPLN { get; set; }

        /// <summary>
        /// wartość od plt od którei adnotacja split jest dodawana do faktury
        /// </summary>
        public decimal SplitPaymentValue { get; set; }
    }
}
