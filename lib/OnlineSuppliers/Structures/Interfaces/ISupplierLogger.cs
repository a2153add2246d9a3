namespace OnlineSuppliers.Structures.Interfaces
{
    /// <summary>Records a failed call to an online supplier.</summary>
    public interface ISupplierLogger
    {
        void LogError(int supplier, string method, string exceptionMessage);
    }
}
