/*
 * Builds a contractor's upcoming delivery list in three steps. The repository loads the
 * contractor's slots, and the scheduler gives each slot its next run from the policy's start
 * moment. The policy then sorts the runs and returns the deliveries without their dates.
 */
using System.Collections.Generic;
using ProfiBiznesRynkowy.Dostawy.Abstracts;
using ProfiBiznesRynkowy.Dostawy.DTO;
using ProfiBiznesRynkowy.Dostawy.Queries.Queries;

namespace ProfiBiznesRynkowy.Dostawy.Queries.Handlers
{
    /// <summary>Reads the contractor's slots, schedules each one's next run and orders them.</summary>
    public class SchedulerOfContractorDeliveriesQueryHandler : ISchedulerOfContractorDeliveriesQueryHandler
    {
        private readonly IDeliveryScheluderProvider _scheduler;
        private readonly IDeliveryRepository _repository;
        private readonly IOrderingDeliveryPolicy _policy;

        public SchedulerOfContractorDeliveriesQueryHandler(IDeliveryScheluderProvider scheduler, IDeliveryRepository repository, IOrderingDeliveryPolicy policy)
        {
            _scheduler = scheduler;
            _repository = repository;
            _policy = policy;
        }

        public List<DeliveryDTO> Handle(ScheduleOfContractorDeliveriesQuery query)
        {
            var deliveries = _repository.GetContractorDeliveries(query.ContractorId);
            // The policy supplies both the start moment and the order, so a different policy
            // changes both together; From is read once per call.
            return _policy.Order(_scheduler.Schedule(deliveries, _policy.From));
        }
    }
}
