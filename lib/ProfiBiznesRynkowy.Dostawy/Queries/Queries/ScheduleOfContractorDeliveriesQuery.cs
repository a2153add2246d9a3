namespace ProfiBiznesRynkowy.Dostawy.Queries.Queries
{
    /// <summary>Asks for the upcoming delivery schedule of one contractor.</summary>
    public class ScheduleOfContractorDeliveriesQuery
    {
        public ScheduleOfContractorDeliveriesQuery(int contractorId)
        {
            ContractorId = contractorId;
        }

        public int ContractorId { get; }
    }
}
