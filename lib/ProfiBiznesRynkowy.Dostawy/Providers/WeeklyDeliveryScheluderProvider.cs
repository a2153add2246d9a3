using System;
using System.Collections.Generic;
using ProfiBiznesRynkowy.Dostawy.Abstracts;
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace ProfiBiznesRynkowy.Dostawy.Providers
{
    /// <summary>
    /// Each slot runs once a week on its day at its time: its next run is the first such moment not
    /// earlier than <c>from</c> (a slot whose time today has passed goes to next week).
    /// </summary>
    public class WeeklyDeliveryScheluderProvider : IDeliveryScheluderProvider
    {
        private readonly DeliveryDayProvider _dayProvider;

        public WeeklyDeliveryScheluderProvider(DeliveryDayProvider dayProvider)
        {
            _dayProvider = dayProvider;
        }

        public IEnumerable<KeyValuePair<DateTime, DeliveryDTO>> Schedule(IEnumerable<DeliveryDTO> deliveries, DateTime from)
        {
            var result = new List<KeyValuePair<DateTime, DeliveryDTO>>();
            foreach (var delivery in deliveries)
            {
                DateTime next = _dayProvider.NextDate(from, delivery.DeliveryDay) + delivery.DeliveryTime;
                if (next < from) next = next.AddDays(7);
                result.Add(new KeyValuePair<DateTime, DeliveryDTO>(next, delivery));
            }
            return result;
        }
    }
}
