using System;
using System.Collections.Generic;
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace ProfiBiznesRynkowy.Dostawy.Abstracts
{
    /// <summary>Gives each delivery slot the date and time of its next run from a moment on.</summary>
    public interface IDeliveryScheluderProvider
    {
        IEnumerable<KeyValuePair<DateTime, DeliveryDTO>> Schedule(IEnumerable<DeliveryDTO> deliveries, DateTime from);
    }
}
