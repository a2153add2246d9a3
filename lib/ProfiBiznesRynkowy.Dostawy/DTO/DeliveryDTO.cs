using System;
using ProfiBiznesRynkowy.Dostawy.Enums;

namespace ProfiBiznesRynkowy.Dostawy.DTO
{
    /// <summary>
    /// One delivery of a route on a day of the week. MyTimeout is the departure time as text
    /// ("hh:mm:ss", optionally preceded by "d.").
    /// </summary>
    public class DeliveryDTO
    {
        public int DeliveryId { get; set; }
        public int RouteId { get; set; }
        public string RouteSymbol { get; set; }
        public string DeliveryName { get; set; }
        public DeliveryDayEnum DeliveryDay { get; set; }
        public TimeSpan DeliveryTime { get; set; }
        public string MyTimeout { get; set; }
    }
}
