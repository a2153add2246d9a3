namespace SelroTro.MotoDB
{
    /// <summary>Filter on artykul.aktywny: 'T', 'N' or both.</summary>
    public enum GoodsAvailability
    {
        Active,
        NonActive,
        All
    }
}
