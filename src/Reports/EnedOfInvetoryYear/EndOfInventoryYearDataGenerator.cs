/*
 * Builds end-of-inventory-year report data by running a Query made from the input. Data is filled
 * from that query, and the header, summary and company-source lists are left empty.
 */
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Contracts;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Queries;

namespace SelroTro.MotoDB.Reports.EnedOfInvetoryYear
{
    public class EndOfInventoryYearDataGenerator : IEndOfInventoryYearDataGenerator
    {
        /// <summary>
        /// Created once in the constructor. An unknown report type makes construction throw.
        /// </summary>
        IQuery _action;
        public EndOfInventoryYearDataGenerator(InputEOIYReportData data)
        {
            _action = new Query(data);
        }

        public ResultReportData GetDataForReport()
        {

            ResultReportData result = new ResultReportData();
            result.Data = _action.GetData();
            return result;
        }
    }
}
