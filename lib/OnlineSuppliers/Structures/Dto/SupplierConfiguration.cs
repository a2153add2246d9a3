namespace OnlineSuppliers.Structures.Dto
{
    /// <summary>Addresses of a supplier's two web services and the customer's codes there.</summary>
    public class SupplierConfiguration
    {
        public string WS1 { get; set; }
        public string WS2 { get; set; }
        public string Fiks { get; set; }
        public string Cyvedor { get; set; }
        public string Pin { get; set; }
        public int ContractorId { get; set; }
    }
}
