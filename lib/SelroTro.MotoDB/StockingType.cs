namespace SelroTro.MotoDB
{
    /// <summary>Which stock the total stock column counts: all, purchased (total less PzW) or consignment (PzW).</summary>
    public enum StockingType
    {
        Total,
        Purchased,
        Consignment
    }
}
