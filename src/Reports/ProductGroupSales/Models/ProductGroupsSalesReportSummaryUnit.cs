/*
 * One summary line: contractor details plus accumulated turnover totals, both created up front so
 * the generator can write into them right after adding the unit.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models
{
    public class ProductGroupsSalesReportSummaryUnit
    {
        public ProductGroupsSalesReportContractorInfo ContractorInfo { get; set; } = new ProductGroupsSalesReportContractorInfo();
        public ProductGroupsSalesReportTurnoverInfo TurnoverInfo { get; set; } = new ProductGroupsSalesReportTurnoverInfo();
    }
}
