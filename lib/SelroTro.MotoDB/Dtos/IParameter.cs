namespace SelroTro.MotoDB.Dtos
{
    /// <summary>One field of a record and the value to write into it.</summary>
    public interface IParameter
    {
        string Field { get; set; }
        object NewValue { get; set; }
    }
}
