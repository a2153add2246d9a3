using System;
using System.Collections.Generic;
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace ProfiBiznesRynkowy.Dostawy.Abstracts
{
    /// <summary>Decides from when and in which order scheduled deliveries are offered.</summary>
    public interface IOrderingDeliveryPolicy
    {
        DateTime From { get; }

        List<DeliveryDTO> Order(IEnumerable<KeyValuePair<DateTime, DeliveryDTO>> scheduled);
    }
}
