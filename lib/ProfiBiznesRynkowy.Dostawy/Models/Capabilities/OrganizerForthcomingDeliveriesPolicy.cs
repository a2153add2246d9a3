/*
 * Sets where scheduling starts and how its result is sorted: the start is the current clock time,
 * and runs are sorted by moment and then by route symbol, with the dates dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProfiBiznesRynkowy.Dostawy.Abstracts;
using ProfiBiznesRynkowy.Dostawy.DTO;
using SelroTro.Ogolne.Abstractions;

namespace ProfiBiznesRynkowy.Dostawy.Models.Capabilities
{
    /// <summary>Offers the deliveries from now on, the nearest first (ties by route symbol).</summary>
    public class OrganizerForthcomingDeliveriesPolicy : IOrderingDeliveryPolicy
    {
        private readonly ITimeProvider _timeProvider;

        public OrganizerForthcomingDeliveriesPolicy(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Read on each access, so each Handle call gets a fresh time.
        /// </summary>
        public DateTime From => _timeProvider.Now();

        public List<DeliveryDTO> Order(IEnumerable<KeyValuePair<DateTime, DeliveryDTO>> scheduled)
        {
            // Example: two Monday 08:00 runs on routes 'B' and 'A' come out A then B.
            return scheduled.OrderBy(x => x.Key).ThenBy(x => x.Value.RouteSymbol).Select(x => x.Value).ToList();
        }
    }
}
