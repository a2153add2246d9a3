/*
 * Output formats CSV, XLSX or PDF, with CSV as the zero default.
 */
namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models
{
    public enum SavingFormats
    {
        CSV,
        XLSX,
        PDF
    }
}
