using SelroTro.Raporty.Models;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.Contracts
{
    /// <summary>
    /// Runs the query built by IQueryBody.
    /// </summary>
    public interface IQuery
    {
        /// <summary>
        /// Get report data by geting sql query string from QueryBody
        /// </summary>   
        List<KoniecRokuRemanentowego> GetData();
    }
}
