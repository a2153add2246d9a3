using System.Collections.Generic;
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace ProfiBiznesRynkowy.Dostawy.Abstracts
{
    /// <summary>Reads the delivery slots (route + delivery) assigned to a contractor.</summary>
    public interface IDeliveryRepository
    {
        IEnumerable<DeliveryDTO> GetContractorDeliveries(int contractorId);
    }
}
