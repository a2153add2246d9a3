namespace SelroTro.MotoDB.KsztaltowanieCeny.Exceptions
{
    /// <summary>A price-shaping database operation failed; carries the message of the cause.</summary>
    public class DbOperationException : System.Exception
    {
        public DbOperationException(string message) : base(message)
        {
        }
    }
}
