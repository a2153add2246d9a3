/*
 * Groups a sales document header with its lines for a report. The header carries id, branch,
 * number, kind, payment and currency, and each SellDocumentPosition carries a value with its
 * currency and VAT rate.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB.OptiSync.Repository.DBO
{
   public class RegularRaportSellDocument
    {
        public int DocumentId { get; set; }
        public int BranchId { get; set; }
        public string Numer { get; set; }
        public char Kind { get; set; }
        public string Payment { get; set; }
        public string Currency { get; set; }

        /// <summary>
        /// Not initialized here, so it stays null until set.
        /// </summary>
        public List<SellDocumentPosition> Positions { get; set; }
    }

    public class SellDocumentPosition
    {
        public int PositionId { get; set; }
        public string Currency { get; set; }
        public decimal Value { get; set; }
        public string Vat { get; set; }
    }

}
