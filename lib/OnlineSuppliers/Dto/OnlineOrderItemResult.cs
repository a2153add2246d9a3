namespace OnlineSuppliers.Dto
{
    /// <summary>What one supplier sold of one requested article (with the replacement it sent instead, if any).</summary>
    public class OnlineOrderItemResult
    {
        public int ContractorId { get; set; }
        public int ProductId { get; set; }
        public string CyvedorNumber { get; set; }
        public decimal QuantityBuyed { get; set; }
        public decimal PriceExclTax { get; set; }
        public string ReplacerCyvedorNumber { get; set; }
        public string ReplacerPrefiks { get; set; }
        public string ReplacerIndeks { get; set; }
        public string ReplacerName { get; set; }
    }
}
