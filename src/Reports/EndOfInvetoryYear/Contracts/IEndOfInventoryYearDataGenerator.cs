/*
 * Produces the ResultReportData for the end-of-inventory-year report, taking no arguments.
 */
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models;

namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.Contracts
{
    public interface IEndOfInventoryYearDataGenerator
    {
        ResultReportData GetDataForReport();
    }
}
