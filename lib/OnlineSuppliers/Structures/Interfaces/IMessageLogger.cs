namespace OnlineSuppliers.Structures.Interfaces
{
    /// <summary>Records the requests sent to an online supplier and their responses; LogRequest returns the id LogResponse attaches to.</summary>
    public interface IMessageLogger
    {
        int LogRequest(int method, int supplierInterfaceId, string request, string guid = "", int pbrId = -1);
        void LogResponse(int requestId, string requestResponse);
    }
}
