using System.Collections.Generic;
using OnlineSuppliers.Structures.Dto;

namespace OnlineSuppliers.Structures.Interfaces
{
    /// <summary>Online suppliers that take part in automatic ordering of a branch.</summary>
    public interface ISupplierPipelineDbConfiguration
    {
        List<OnlineSupplierForPipeline> GetSuppliersForOrderPipeline(int branchId);
    }
}
