namespace OnlineSuppliers.Structures.Dto
{
    /// <summary>A supplier taking automatic orders, with its order priority.</summary>
    public class OnlineSupplierForPipeline
    {
        public int ContractorId { get; set; }
        public int OrderPriority { get; set; }
    }
}
