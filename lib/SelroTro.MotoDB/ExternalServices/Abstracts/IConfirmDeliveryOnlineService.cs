namespace SelroTro.MotoDB.ExternalServices.Abstracts
{
    /// <summary>Stores and reads the JSON with a supplier's online-delivery confirmation endpoints (per contractor and branch).</summary>
    public interface IConfirmDeliveryOnlineService
    {
        void SaveEndpoints(string json, int contractorID, int branchId);
        string GetEndpoints(int contractorid, int branchId);
    }
}
