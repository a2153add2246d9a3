namespace SelroTro.Ogolne.Dto
{
    /// <summary>Outcome of an operation: HasError with the error message, or success.</summary>
    public class Result
    {
        public bool HasError { get; set; }
        public string Error { get; set; }
    }
}
