/*
 * Groups by contractor, by prefix or by both; ByContractor is the zero default.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums
{
    public enum ProductGroupsSalesReportGrouping
    {
        ByContractor,
        ByPrefix,
        ByBoth
    }
}
