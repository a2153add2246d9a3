/*
 * Carries the input and output of the end-of-inventory-year report. Query reads the warehouse and
 * branch ids and the report type from InputEOIYReportData. EndOfInventoryYearDataGenerator fills
 * ResultReportData.
 */
using SelroTro.Raporty.Models;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models
{
   

    public class InputEOIYReportData
    {
        /// <summary>
        /// Query adds this as the warehouseId parameter only when it is greater than -1, so -1
        /// means no warehouse filter.
        /// </summary>
        public int WarehouseId { get; set; }
        public string WarehouseName {  get; set; }
        /// <summary>
        /// Likewise, -1 or less leaves out the branchId parameter.
        /// </summary>
        public int BranchId { get; set; }

        public string BranchAlias { get; set; }
        public List<Columns> Columns { get; set; }
        public AdditionalOptions AddOptions { get; set; }
        public SavingFormats SaveForm { get; set; }
        public ReportType RepType { get; set; }
    }
    public class AdditionalOptions
    {
        public bool ReportCompanySource { get; set; }
        public bool Header { get; set; }
        public bool Summary { get; set; }

    }
    public class ResultReportData
    {
        /// <summary>
        /// Only the three string lists are created here. Data stays null until a generator assigns
        /// it.
        /// </summary>
        public ResultReportData()
        {
            ReportCompanySource = new List<string>();
            Header = new List<string>();
            Summary = new List<string>();
        }
        public List<KoniecRokuRemanentowego> Data { get; set; }
        public List<string> Header { get; set; }
        public List<string> Summary { get; set; }
        public List<string> ReportCompanySource { get; set; }
    }
}
