using OnlineSuppliers.Structures.Dto;

namespace OnlineSuppliers.Structures.Interfaces
{
    /// <summary>Connection settings of an online supplier (web-service addresses, customer codes, FTP access), kept per contractor.</summary>
    public interface ISupplierDbConfiguration
    {
        string GetSupplierConfigurationForContractor(int contractorId);
        string GetSupplierConfiguration(int contractorId, int branchId);
        SupplierConfiguration GetSupplierConfigurationObject(int contractorId, int branchId);
        int GetSupplierInterfaceId(int contractorId);
        string[] GetSupplierFTPAccessData(int contractorId);
        void SaveSupplierConfiguration(int contractorId, string configuration);
    }
}
