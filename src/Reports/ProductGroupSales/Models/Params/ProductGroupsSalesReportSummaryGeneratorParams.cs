/*
 * Settings for the summary generator: whether contractors are keyed by fiks number, and which
 * grouping shapes both the summary keys and the formatted lines.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models.Params
{
    using Enums;

    public class ProductGroupsSalesReportSummaryGeneratorParams
    {
        public bool IsSummaryByFiksNumber { get; set; }

        public ProductGroupsSalesReportGrouping GroupingType { get; set; }
    }
}
