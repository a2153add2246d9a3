/*
 * Contract for turning a schedule query for one contractor into that contractor's upcoming
 * deliveries as an ordered list.
 */
using System.Collections.Generic;
using ProfiBiznesRynkowy.Dostawy.DTO;
using ProfiBiznesRynkowy.Dostawy.Queries.Queries;

namespace ProfiBiznesRynkowy.Dostawy.Abstracts
{
    public interface ISchedulerOfContractorDeliveriesQueryHandler
    {
        List<DeliveryDTO> Handle(ScheduleOfContractorDeliveriesQuery query);
    }
}
