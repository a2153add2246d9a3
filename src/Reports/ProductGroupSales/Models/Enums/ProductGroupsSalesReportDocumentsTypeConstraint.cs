/*
 * Restricts which document kinds the report includes; Unknown is the zero default.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums
{
    public enum ProductGroupsSalesReportDocumentsTypeConstraint
    {
        Unknown,
        InvoicesOnly,
        ReceiptsOnly,
        Both
    }
}
