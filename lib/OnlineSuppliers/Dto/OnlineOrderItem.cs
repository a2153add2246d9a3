namespace OnlineSuppliers.Dto
{
    /// <summary>One article of an online order as requested: its article id here, its number and the quantity wanted.</summary>
    public class OnlineOrderItem
    {
        public int ProductId { get; set; }
        public string CyvedorNumber { get; set; }
        public decimal QuantityOrdered { get; set; }
    }
}
