/*
 * Contractor details printed beside one summary line; the summary generator overwrites them with
 * each row added to that line.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models
{
    public class ProductGroupsSalesReportContractorInfo
    {
        public string Abbreviation { get; set; }

        public string FiksNumber { get; set; }

        public string VatNumber { get; set; }

        public string ServiceAgentAbbreviation { get; set; }
    }
}
