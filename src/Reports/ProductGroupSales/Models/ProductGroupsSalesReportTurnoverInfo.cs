/*
 * Running totals for one summary key: net and gross worth, margin and quantity. Sales add to them
 * and corrections subtract from them.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models
{
    public class ProductGroupsSalesReportTurnoverInfo
    {
        public decimal NetWorth { get; set; }

        public decimal GrossWorth { get; set; }

        public decimal Margin { get; set; }

        public decimal Quantity { get; set; }
    }
}
