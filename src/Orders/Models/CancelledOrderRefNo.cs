/*
 * Derives the reference number of a cancelled order by appending the suffix to the source number,
 * so "ZAM/1" becomes "ZAM/1_S".
 */
using System;

namespace SelroTro.MotoDB.Orders.Models
{
    public class CancelledOrderRefNo
    {
        private const string CanceledPostfix = "_S";
        
        public string RefNo { get; }

        private CancelledOrderRefNo(string refNo)
        {
            RefNo = refNo;
        }

        public static CancelledOrderRefNo Create(string referenceNumber)
        {
            // Null or empty input throws ArgumentNullException, with no parameter name, so a bare
            // suffix is never produced.
            if (String.IsNullOrEmpty(referenceNumber))
                throw new ArgumentNullException();

            return new CancelledOrderRefNo(referenceNumber + CanceledPostfix);
        }
    }
}
