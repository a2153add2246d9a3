/*
 * Holds the report data: an XML response wrapper with root name GetProfiPowerReportResponse, one
 * bonus per user as output, and per-user input dates where a null EndDate falls back to a
 * repository default.
 */
using System;
using System.Xml.Serialization;

namespace SelroTro.MotoDB.ProfiPowerReport
{
    [Serializable]
    [XmlRoot(ElementName = "GetProfiPowerReportResponse")]
    public class GetProfiPowerReportResponse
    {
        public ProfiPowerValue[] ProfiPowerValues { get; set; }
    }

    public class ProfiPowerValue
    {
        public decimal Bonus { get; set; }
        public string UserName { get; set; }
    }

    public class ProfiPowerUsers
    {
        public string UserName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
